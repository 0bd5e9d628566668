/*
 * Shows modal Android alert dialogs and turns the user's button or item tap into an awaitable
 * string result. Each method builds an AlertDialog, wires its click handlers to complete a
 * TaskCompletionSource, shows the dialog, and awaits that task. If the ok or cancel label is null
 * or empty, that button is left off. The caller gets back either the label of the tapped button,
 * the tapped item text, or the typed text.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;

namespace SpeedCam.Utility
{
    public class UIDisplay
    {
        public static async Task<string> DisplayActionSheet(Context context, string title, string cancel, string ok, params string[] actions)
        {
            // Click handlers complete this task, so the awaiting caller resumes only after the
            // user taps something.
            TaskCompletionSource<string> source = new TaskCompletionSource<string>();
            string selected = null;
            AlertDialog.Builder d = new AlertDialog.Builder(context);
            d.SetTitle(title);
            if (!string.IsNullOrEmpty(ok))
            {
                d.SetPositiveButton(ok, delegate (object s, DialogClickEventArgs e)
                {
                    selected = ok;
                    source.SetResult(selected);
                    return;
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                d.SetNegativeButton(cancel, delegate (object s, DialogClickEventArgs e)
                {
                    selected = cancel;
                    source.SetResult(selected);
                    return;
                });
            }
            if (actions != null)
            {
                // The list items are shown alongside any ok or cancel buttons, and tapping an item
                // completes the task just as a button does.
                d.SetItems(actions, delegate (object s, DialogClickEventArgs e)
                {
                    // The handler reports which row was tapped by index, so with actions {"Low",
                    // "High"} a tap on the second row returns "High".
                    selected = actions[e.Which];
                    source.SetResult(selected);
                    return;
                });
            }

            // Because the dialog cannot be dismissed with back or an outside tap, it closes only
            // through a click handler, and those handlers are what complete the task.
            d.SetCancelable(false);
            d.Create().Show();
            return await source.Task;
        }

        /// <summary>
        /// Defaults to text with keyboard suggestions off; pass another InputTypes value for numeric
        /// or password entry.
        /// </summary>
        public static async Task<string> InputBox(Context context, string title, string cancel, string ok, string text, InputTypes inputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions)
        {
            TaskCompletionSource<string> source = new TaskCompletionSource<string>();
            string selected = null;
            AlertDialog.Builder d = new AlertDialog.Builder(context);
            d.SetTitle(title);
            // The EditText is created here and captured by the ok handler, which reads its current
            // text when the button is tapped.
            EditText edtInputBox = new EditText(context);
            edtInputBox.Text = text;
            edtInputBox.InputType = inputType;
            d.SetView(edtInputBox);
            if (!string.IsNullOrEmpty(ok))
            {
                d.SetPositiveButton(ok, delegate (object s, DialogClickEventArgs e)
                {
                    // This returns whatever the user typed, which may be empty, and not the ok
                    // label.
                    selected = edtInputBox.Text;
                    source.SetResult(selected);
                    return;
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                d.SetNegativeButton(cancel, delegate (object s, DialogClickEventArgs e)
                {
                    // Cancelling returns the cancel label rather than null, so callers must
                    // compare the result against that label.
                    selected = cancel;
                    source.SetResult(selected);
                    return;
                });
            }

            d.SetCancelable(false);
            d.Create().Show();
            return await source.Task;
        }

        public static async Task<string> ConfirmMessage(Context context, string title, string cancel, string ok, string text)
        {
            TaskCompletionSource<string> source = new TaskCompletionSource<string>();
            string selected = null;
            AlertDialog.Builder d = new AlertDialog.Builder(context);
            d.SetTitle(title);
            // The text is shown as a read-only message, unlike InputBox, where it seeds an
            // editable field.
            d.SetMessage(text);
            if (!string.IsNullOrEmpty(ok))
            {
                d.SetPositiveButton(ok, delegate (object s, DialogClickEventArgs e)
                {
                    selected = ok;
                    source.SetResult(selected);
                    return;
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                d.SetNegativeButton(cancel, delegate (object s, DialogClickEventArgs e)
                {
                    selected = cancel;
                    source.SetResult(selected);
                    return;
                });
            }

            d.SetCancelable(false);
            d.Create().Show();
            // The result is ok or cancel, whichever button was tapped.
            return await source.Task;
        }
    }
}
