#pragma warning disable 1591

namespace SpeedCam {
	
	
	/// <summary>
	///  This class provides access to compile time constant values compiled from XML resource files in the application.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
	public partial class Resource {
		
		/// <summary>
		///  This class provides access to compile time constant values compiled from style resources in the application.
		/// </summary>
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
