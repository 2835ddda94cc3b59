// Stand-in of the device: AndroidX AppCompatActivity, the activity with a toolbar as its action bar.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        private ActionBar _supportActionBar;

        public AppCompatActivity() { }

        /// <summary>The toolbar shown as the action bar (its title and the options menu are printed by the screen).</summary>
        internal AndroidX.AppCompat.Widget.Toolbar SupportToolbar { get; private set; }

        public ActionBar SupportActionBar => _supportActionBar;

        public virtual void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            _supportActionBar = toolbar is null ? null : new ActionBar(toolbar);
            InvalidateMenu();
        }
    }
}
