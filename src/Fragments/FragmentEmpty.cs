/*
 * Supplies a fragment that only inflates the fragment_empty layout and keeps the view it returns.
 * It holds no other state and has no other behaviour.
 */
using System;
using Android.OS;
using Android.Views;

namespace SpeedCam.Fragments {
    public class FragmentEmpty : AndroidX.Fragment.App.Fragment {

        #region Singleton
        public static FragmentEmpty Instance { get { return lazy.Value; } }
        /// <summary>
        /// Lazy builds one shared instance on the first read of Instance, so every caller gets the
        /// same fragment object.
        /// </summary>
        private static readonly Lazy<FragmentEmpty> lazy = new Lazy<FragmentEmpty>(() => new FragmentEmpty());
        #endregion

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        #region UI
        View thisView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            thisView = inflater.Inflate(Resource.Layout.fragment_empty, null);
            return thisView;
        }
        #endregion

    }
}
