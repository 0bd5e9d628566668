/*
 * Swaps fragments into a container view of an activity and keeps a back stack of them, with the
 * newest entry at index 0. SetupContent sets the default activity and container and empties the
 * stack; it must run before the overloads without an activity argument, which use those defaults.
 * Push records the fragment with its activity, container and an optional callback, then shows it;
 * Pop drops the top entry, shows the one below and passes that fragment to the dropped entry's
 * callback.
 */
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpeedCam.Utility
{
    public static class AppNavigation
    {
        public static Fragment ActiveFragment = null;
        public static AppCompatActivity ActiveActivity = null;
        static List<NaviStack> Stack = new List<NaviStack>();
        static int ViewId = 0;
        public static Action<Fragment> OnNavigate = null;
        public static void SetupContent(AppCompatActivity activity, int viewId)
        {
            ActiveActivity = activity;
            ViewId = viewId;
            Stack.Clear();
        }

        /// <summary>
        /// A null fragment only clears ActiveFragment. Exceptions from the transaction are
        /// swallowed, so a failed navigation skips OnNavigate and the caller is not told.
        /// </summary>
        public static void NavigateTo(Fragment fragment)
        {
            try
            {
                ActiveFragment = fragment;
                if (ActiveFragment == null)
                {
                    return;
                }

                ActiveActivity.SupportFragmentManager
                                                  .BeginTransaction()
                                                  .Replace(ViewId, ActiveFragment).Commit();
                OnNavigate?.Invoke(fragment);
            }
            catch
            {

            }
        }

        public static void NavigateTo(Fragment fragment, AppCompatActivity activity, int viewId)
        {
            try
            {
                ActiveFragment = fragment;
                if (ActiveFragment == null)
                {
                    return;
                }

                activity.SupportFragmentManager
                                                  .BeginTransaction()
                                                  .Replace(viewId, ActiveFragment).Commit();

                OnNavigate?.Invoke(fragment);
            }
            catch
            {

            }
        }

        public static Fragment Push(Fragment fragment, Action<Fragment> onPop = null)
        {
            // A fragment already on top (same reference) is not pushed twice, but it is still
            // navigated to again.
            if (Stack.Count == 0 || fragment != Stack[0].NaviFragment)
            {
                Stack.Insert(0, new NaviStack
                {
                    ParentActivity = ActiveActivity,
                    ViewId = ViewId,
                    NaviFragment = fragment,
                    OnPop = onPop
                });
            }

            NavigateTo(fragment);
            return fragment;
        }

        public static Fragment Push(Fragment fragment, AppCompatActivity activity, int viewId, Action<Fragment> onPop = null)
        {
            if (Stack.Count == 0 || fragment != Stack[0].NaviFragment)
            {
                Stack.Insert(0, new NaviStack
                {
                    ParentActivity = activity,
                    ViewId = viewId,
                    NaviFragment = fragment,
                    OnPop = onPop
                });
            }

            NavigateTo(fragment, activity, viewId);
            return fragment;
        }

        public static Fragment Pop()
        {
            if (Stack.Count() == 0)
            {
                return null;
            }

            // With the stack [B, A], Pop removes B, shows A in its recorded activity and
            // container, and calls B's onPop with A. Popping the last entry empties the stack and
            // returns null, with no navigation and no onPop call.
            NaviStack pop = Stack[0];
            Stack.RemoveAt(0);

            if (Stack.Count() == 0)
            {
                return null;
            }

            Fragment fragment = Stack[0].NaviFragment;

            NavigateTo(fragment, Stack[0].ParentActivity, Stack[0].ViewId);
            pop.OnPop?.Invoke(fragment);
            return fragment;
        }

        /// <summary>
        /// Empties the history without changing the fragment on screen.
        /// </summary>
        public static void Clear()
        {
            Stack.Clear();
        }

        public static int FragmentCount
        {
            get { return Stack.Count; }
        }
    }

    /// <summary>
    /// One back-stack entry: where the fragment was shown and the callback to run when it is popped
    /// off.
    /// </summary>
    internal class NaviStack
    {
        public AppCompatActivity ParentActivity;
        public int ViewId;
        public Fragment NaviFragment;
        public Action<Fragment> OnPop;
    }
}
