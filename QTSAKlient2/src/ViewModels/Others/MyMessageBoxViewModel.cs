/*
 * Backs a custom message box window. The constructor stores the view, sets the title and message,
 * then calls GetIconPath, which picks an icon and which button group is shown from the
 * MessageBoxTypes value. For OkCancel and Question the two commands set the window's DialogResult
 * to true or false. In WPF that closes a window opened with ShowDialog and returns the value from
 * it.
 */
using System.Windows.Input;
using QTSAKlient2.Enums;
using QTSAKlient2.Utils;
using QTSAKlient2.Views.Others;

namespace QTSAKlient2.ViewModels.Others
{
	public class MyMessageBoxViewModel : BaseViewModel
	{
		private MyMessageBoxView _myMessageBoxView;
		private string _title;
		private string _message;
		private string _imagePath;
		private bool _buttonOkIsVisible;
		private bool _buttonsYesNoIsVisible;
		private bool _buttonsOkCancelIsVisible;

		public MyMessageBoxViewModel(string title, string message, MessageBoxTypes messageBoxType, MyMessageBoxView myMessageBoxView)
		{         
			this._myMessageBoxView = myMessageBoxView;
			this.Title = title;
			this.Message = message;
			// All three flags are cleared first, so a type the switch does not list shows no
			// buttons.
			ButtonOkIsVisible = false;
			ButtonsOkCancelIsVisible = false;
			ButtonsYesNoIsVisible = false;
			GetIconPath(messageBoxType);
			// For every other type both commands stay null.
			if (messageBoxType == MessageBoxTypes.OkCancel || messageBoxType == MessageBoxTypes.Question)
			{
				CommandYesOk = new CommandGeneric(YesOk);
				CommandNoCancel = new CommandGeneric(NoCancel);
			}
		}

		#region Properties

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				OnPropertyChanged("Title");
			}
		}


		public string Message
		{
			get { return _message;}
			set
			{
				_message = value;
				OnPropertyChanged("Message");
			}
		}

		public string ImagePath
		{
			get { return _imagePath;}
			set
			{
				_imagePath = value;
				OnPropertyChanged("ImagePath");
			}
		}

		public bool ButtonOkIsVisible
		{
			get
			{
				return _buttonOkIsVisible;
			}
			set
			{
				_buttonOkIsVisible = value;
				OnPropertyChanged("ButtonOkIsVisible");
			}
		}

		public bool ButtonsYesNoIsVisible
		{
			get
			{
				return _buttonsYesNoIsVisible;
			}
			set
			{
				_buttonsYesNoIsVisible = value;
				OnPropertyChanged("ButtonsYesNoIsVisible");
			}
		}

		public bool ButtonsOkCancelIsVisible
		{
			get
			{
				return _buttonsOkCancelIsVisible;
			}
			set
			{
				_buttonsOkCancelIsVisible = value;
				OnPropertyChanged("ButtonsOkCancelIsVisible");
			}
		}

		public ICommand CommandYesOk { get; set; }

		public ICommand CommandNoCancel { get; set; }
		#endregion

		#region CommandUse

		public void YesOk()
		{
			_myMessageBoxView.DialogResult = true;
		}

		public void NoCancel()
		{
			_myMessageBoxView.DialogResult = false;
		}

		#endregion

		/// <summary>
		/// For each listed type exactly one button flag ends up true. OkCancel reuses the
		/// information icon, and Question shows yes/no buttons. A value not listed leaves ImagePath
		/// unset.
		/// </summary>
		private void GetIconPath(MessageBoxTypes messageBoxType)
		{
			switch (messageBoxType)
			{
				case MessageBoxTypes.Information:
					ImagePath = "..\\..\\Images\\Information.png";
					ButtonOkIsVisible = true;
					ButtonsOkCancelIsVisible = false;
					ButtonsYesNoIsVisible = false;
					break;
				case MessageBoxTypes.Error:
					ImagePath = "..\\..\\Images\\Error.png";
					ButtonOkIsVisible = true;
					ButtonsOkCancelIsVisible = false;
					ButtonsYesNoIsVisible = false;
					break;
				case MessageBoxTypes.Warning:
					ImagePath = "..\\..\\Images\\Warning.png";
					ButtonOkIsVisible = true;
					ButtonsOkCancelIsVisible = false;
					ButtonsYesNoIsVisible = false;
					break;
				case MessageBoxTypes.OkCancel:
					ImagePath = "..\\..\\Images\\Information.png";
					ButtonsOkCancelIsVisible = true;
					ButtonOkIsVisible = false;
					ButtonsYesNoIsVisible = false;
					break;
				case MessageBoxTypes.Question:
					ImagePath = "..\\..\\Images\\help_v2.png";
					ButtonsYesNoIsVisible = true;
					ButtonOkIsVisible = false;
					ButtonsOkCancelIsVisible = false;
					break;
			}
		}
	}
}
