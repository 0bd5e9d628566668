/*
 * Color resource ids are refreshed through ResourceIdManager before the class is first used.
 */
#pragma warning disable 1591

namespace SpeedCam {
	public partial class Resource {
		
		public partial class Color {
			static Color() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private constructor blocks creating instances.
			/// </summary>
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591
