// Stand-in for the outside ASTUIWidget library: the base of a wizard page.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// A page of a wizard shown by Wizard.Show. It queues the page that follows it, says whether
    /// Next may be pressed, and shares WizardData with every other page.
    /// </summary>
    public class BaseWizardPage : Page
    {
        #region Fields
        // One store for all pages: the first page fills it in its constructor, before
        // Wizard.Show runs; Wizard.Show empties it when the wizard closes.
        private static readonly Dictionary<string, object> _wizardData = new Dictionary<string, object>();

        private bool _canGoToNextPage;
        private BaseWizardPage _nextPage;
        private bool _isLastPage;
        #endregion

        #region Properties
        /// <summary>
        /// Data shared by all pages of the wizard, keyed by name (a missing key throws).
        /// </summary>
        protected Dictionary<string, object> WizardData
        {
            get
            {
                return _wizardData;
            }
        }

        /// <summary>
        /// Enables the wizard's Next (or Finish) button for this page; changes apply at once.
        /// </summary>
        protected internal bool CanGoToNextPage
        {
            get
            {
                return _canGoToNextPage;
            }
            set
            {
                _canGoToNextPage = value;
                EventHandler handler = CanGoToNextPageChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The page queued by Go_To_Next_Page, or null.
        /// </summary>
        internal BaseWizardPage NextPage
        {
            get
            {
                return _nextPage;
            }
            set
            {
                _nextPage = value;
            }
        }

        /// <summary>
        /// True when this page was queued as the last one: it shows Finish instead of Next.
        /// </summary>
        internal bool IsLastPage
        {
            get
            {
                return _isLastPage;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when CanGoToNextPage is set, so the wizard updates its button.
        /// </summary>
        internal event EventHandler CanGoToNextPageChanged;
        #endregion

        #region Navigation
        /// <summary>
        /// Queues the page shown after this one when On_Next returns true.
        /// </summary>
        protected void Go_To_Next_Page(BaseWizardPage nextPage)
        {
            Go_To_Next_Page(nextPage, false);
        }

        /// <summary>
        /// Queues the page shown after this one when On_Next returns true; isLastPage makes that
        /// page show Finish instead of Next.
        /// </summary>
        protected void Go_To_Next_Page(BaseWizardPage nextPage, bool isLastPage)
        {
            _nextPage = nextPage;
            if (nextPage != null)
            {
                nextPage._isLastPage = isLastPage;
            }
        }

        /// <summary>
        /// Called when Next is pressed: true moves to the queued page, false stays here.
        /// </summary>
        public virtual bool On_Next()
        {
            return true;
        }

        /// <summary>
        /// Called when Finish is pressed: true ends the wizard with WizardResult.Finish, anything
        /// else keeps it open.
        /// </summary>
        public virtual bool? On_Finish()
        {
            return true;
        }

        /// <summary>
        /// Empties the shared data once a wizard has closed.
        /// </summary>
        internal static void Clear_Wizard_Data()
        {
            _wizardData.Clear();
        }
        #endregion
    }
}
