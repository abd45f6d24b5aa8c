/*
 * Drives the main menu of a WPF window: four commands, bound from the view, each open a screen,
 * open a history panel or print, and four notification-raising flags mark which menu button
 * appears checked. Each action first calls ChangeCheckedButton so that at most one flag is true,
 * then swaps a user control on the shared MainWindowViewModel or shows a dialog owned by the
 * shared MainWindowView. Both shared objects come from the constructor and are used by every
 * action. Failures in verify, history and print are logged and reported in a message box rather
 * than rethrown.
 */
using log4net;
using QTSAKlient2.Models;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels
{
    public class MainMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Names the menu buttons for ChangeCheckedButton; NoButton clears every flag rather than
        /// naming a real button.
        /// </summary>
        private enum Buttons
        {
            CreateNewTimeStamp,
            VerifyTimeStamp,
            History,
            Print,
            NoButton
        }

        //-----------------------
        // FIELDS
        //-----------------------

        private MainWindowViewModel _vmMainWin;
        private MainWindowView _mainWinView;

        private bool _buttonCreateNewTSIsChecked;
        private bool _buttonVerifyTSIsChecked;
        private bool _buttonHistoryIsChecked;
        private bool _buttonPrintIsChecked;

        /// <summary>
        /// InitCommands runs before ChangeCheckedButton, so the commands exist before the first
        /// property notifications go out. The menu starts with all four flags false.
        /// </summary>
        public MainMenuViewModel(MainWindowViewModel vmMainWin, MainWindowView mainWinView)
        {
            _vmMainWin = vmMainWin;
            _mainWinView = mainWinView;

            this.InitCommands();

            ChangeCheckedButton(Buttons.NoButton);
        }

        /// <summary>
        /// PROPERTIES
        /// </summary>
        public bool ButtonCreateNewTSIsChecked
        {
            get
            {
                return _buttonCreateNewTSIsChecked;
            }
            set
            {
                _buttonCreateNewTSIsChecked = value; OnPropertyChanged("ButtonCreateNewTSIsChecked");
            }
        }

        public bool ButtonVerifyTSIsChecked
        {
            get
            {
                return _buttonVerifyTSIsChecked;
            }
            set
            {
                _buttonVerifyTSIsChecked = value; OnPropertyChanged("ButtonVerifyTSIsChecked");
            }
        }

        public bool ButtonHistoryIsChecked
        {
            get
            {
                return _buttonHistoryIsChecked;
            }
            set
            {
                _buttonHistoryIsChecked = value; OnPropertyChanged("ButtonHistoryIsChecked");
            }
        }

        public bool ButtonPrintIsChecked
        {
            get
            {
                return _buttonPrintIsChecked;
            }
            set
            {
                _buttonPrintIsChecked = value; OnPropertyChanged("ButtonPrintIsChecked");
            }
        }


        /// <summary>
        /// Odchytnout kliknuti na polozku "Nove casove razitko" v hlavnim menu
        /// </summary>
        public ICommand CommandCreateNewTimestamp { get; set; }


        /// <summary>
        /// Odchytnout kliknuti na polozku "Overit existujici casove razitko" v hlavnim menu
        /// </summary>
        public ICommand CommandVerifyTimeStamp { get; set; }

        /// <summary>
        /// Odchytnout kliknuti na polozku "Historie vydanych casovych razitek" v hlavnim menu
        /// </summary>
        public ICommand CommandGoHistoryOfIssuedTs { get; set; }

        /// <summary>
        /// Tisk aktualniho userControlu v nastaveni DLE NASTAVÉNÍ
        /// </summary>
        public ICommand CommandPrintCurrentUserControl { get; set; }



        /// <summary>
        /// One static logger for the class, named after the declaring type found by reflection at
        /// type initialisation.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Otevreni noveho casoveho razitka
        /// </summary>
        public void CreateNewTimeStamp()
        {
            // The Create button is marked before the file dialog opens, so it stays checked while
            // the user chooses a file.
            this.ChangeCheckedButton(Buttons.CreateNewTimeStamp);

            //Nejprve se zobrazi dialog pro výber souboru
            string selectedFile = Dialogs.GetFilePathFromOpenFileDialog(Properties.Resources.CreateTsVM_ChooseFile,
                                                                        Properties.Resources.CreateTsVM_PdfFile + "|*.pdf|" +
                                                                        Properties.Resources.CreateTsVM_Textfiles + "|*.txt;*.docx;*.doc;*.rtf" + "|" +
                                                                        Properties.Resources.CreateTsVM_Allfiles + "|*.*");
            // Whatever path the dialog returned goes straight to the new view. The title is
            // changed before the view is installed as the current user control.
            CreateTimeStampView ctsv = new CreateTimeStampView(this._vmMainWin, this._mainWinView, selectedFile);
            this._vmMainWin.ChangeCurrentUserControlTitle(Properties.Resources.CreateTsVM_CreateTimeStampSmall);
            this._vmMainWin.CurrentUserControl = ctsv;
        }

        /// <summary>
        /// Otevreni existujiciho casoveho razitka
        /// </summary>
        public void VerifyTimeStamp()
        {
            try
            {
                // Here the control is installed before the title changes, the reverse of
                // CreateNewTimeStamp.
                this.ChangeCheckedButton(Buttons.VerifyTimeStamp);

                this._vmMainWin.CurrentUserControl = new VerifyTimeStampView(this._vmMainWin);
                this._vmMainWin.ChangeCurrentUserControlTitle(Properties.Resources.MainMenuVM_VerifyTs);
            }
            catch (Exception e)
            {
                // The log keeps the full exception text with its stack trace. The user sees only
                // the exception message after a localised prefix, in a box owned by the main
                // window.
                log.Error("Error while verifying existing time stamp - " + e.ToString());
                Messages.MsgError(Properties.Resources.MainWindowVM_ErrorwhileVerifyingExistingTs + " - " + e.Message, this._mainWinView);
            }
        }

        /// <summary>
        /// Otevreni historie vydanych casovych razitek
        /// </summary>
        public void GoHistoryOfIssuedTs()
        {
            try
            {
                // History goes into LeftMenuUserControl, so the current user control in the main
                // area is left as it was.
                this.ChangeCheckedButton(Buttons.History);

                HistoryOfIssuedTsView tsHistory = new HistoryOfIssuedTsView(_vmMainWin);
                _vmMainWin.LeftMenuUserControl = tsHistory;
            }
            catch (Exception ex)
            {
                log.Error("Error while displaying history of issued time stamps");
                Messages.MsgError("Při zobrazování historie časových razítek nastala chyba - " + ex.Message, this._mainWinView);
            }
        }

        /// <summary>
        /// Tiskne SCREENSHOT POUZE userControlu v tabControlu (casove razitko,verifikace, stazeni atd)
        /// </summary>
        public void PrintCurrentUserControl()
        {
            try
            {
                this.ChangeCheckedButton(Buttons.Print);
                // A settings flag chooses the path: with it set, the system print dialog prints
                // directly; without it, a preview window handles printing.
                if (Manager.Instance.SettingsManager.Settings.GeneralSettings.PrintWithoutPreview)
                {
                    PrintDialog pd = new PrintDialog();
                    bool? result = pd.ShowDialog();
                    // ShowDialog returns a nullable bool, so printing happens only on an explicit
                    // true; cancel or null prints nothing.
                    if (result.HasValue == true && result.Value == true)
                    {
                        // This is an exact type match, so a subclass of TimeStampDetailsView takes
                        // the else branch. For the details view only its PrintableArea visual is
                        // printed, not the whole control.
                        if (this._vmMainWin.CurrentUserControl.GetType() == typeof(TimeStampDetailsView))
                        {
                            TimeStampDetailsView tsDetView = (TimeStampDetailsView)this._vmMainWin.CurrentUserControl;
                            pd.PrintVisual(tsDetView.PrintableArea, Properties.Resources.MainWindowVM_PrintCurrentWindow);
                        }
                        else
                            pd.PrintVisual(this._vmMainWin.CurrentUserControl, Properties.Resources.MainWindowVM_PrintCurrentWindow);
                    }
                }
                else
                {
                    // ShowDialog is modal, so the reset to NoButton below runs only after the
                    // preview window closes. The Print button stays checked for as long as it is
                    // open.
                    Views.Others.PrintPreviewView printPreview = new Views.Others.PrintPreviewView(this._mainWinView, this._vmMainWin);
                    printPreview.ShowDialog();
                }

                // Printing is a one-shot action, so the Print button is unchecked again once
                // printing or the preview closes. Create, verify and history leave their button
                // checked.
                this.ChangeCheckedButton(Buttons.NoButton);
            }
            catch (Exception ex)
            {
                log.Error("Error while printing application screenshot - " + ex.ToString());
                // The flags are cleared before the error box appears, so the Print button does not
                // stay checked while the message is shown.
                this.ChangeCheckedButton(Buttons.NoButton);
                Messages.MsgError("Při tisku nastala chyba - " + ex.Message, this._mainWinView);
            }
        }

        //inits all commands
        private void InitCommands()
        {
            // Each command wraps the matching public method in a ToExecute delegate, with null
            // passed as the second argument.
            CommandCreateNewTimestamp = new CommandGeneric(new ToExecute(this.CreateNewTimeStamp), null);
            CommandVerifyTimeStamp = new CommandGeneric(new ToExecute(this.VerifyTimeStamp), null);
            CommandGoHistoryOfIssuedTs = new CommandGeneric(new ToExecute(this.GoHistoryOfIssuedTs), null);
            CommandPrintCurrentUserControl = new CommandGeneric(new ToExecute(this.PrintCurrentUserControl), null);
        }


        /// <summary>
        /// Zmeni vyber z tlacitek v levem menu - vrati vsechna tlacitka do defaultni barvy vsehcno krom noveho podkladu
        /// </summary>
        /// <param name="checkedButton"></param>
        private void ChangeCheckedButton(Buttons checkedButton)
        {
            // Every named case writes all four flags, leaving exactly one true, or none for
            // NoButton. That is four property notifications per call.
            switch (checkedButton)
            {
                case Buttons.CreateNewTimeStamp:
                    ButtonCreateNewTSIsChecked = true; ButtonVerifyTSIsChecked = false; ButtonHistoryIsChecked = false; ButtonPrintIsChecked = false;
                    break;
                case Buttons.VerifyTimeStamp:
                    ButtonCreateNewTSIsChecked = false; ButtonVerifyTSIsChecked = true; ButtonHistoryIsChecked = false; ButtonPrintIsChecked = false;
                    break;
                case Buttons.History:
                    ButtonCreateNewTSIsChecked = false; ButtonVerifyTSIsChecked = false; ButtonHistoryIsChecked = true; ButtonPrintIsChecked = false;
                    break;
                case Buttons.Print:
                    ButtonCreateNewTSIsChecked = false; ButtonVerifyTSIsChecked = false; ButtonHistoryIsChecked = false; ButtonPrintIsChecked = true;
                    break;
                case Buttons.NoButton:
                    ButtonCreateNewTSIsChecked = false; ButtonVerifyTSIsChecked = false; ButtonHistoryIsChecked = false; ButtonPrintIsChecked = false;
                    break;
                // Reached only for a value outside the five named members, such as an integer cast
                // to Buttons. The flags are left unchanged and a warning is logged.
                default:
                    log.Warn("Unknown option for changing backgroung of menu buttons");
                    break;
            }
        }
    }
}
