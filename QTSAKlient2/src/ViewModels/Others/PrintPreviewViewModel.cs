/*
 * Builds a print preview of the main window's current user control and prints it. The constructor
 * renders the control, or only the PrintableArea of a TimeStampDetailsView, into a 96-DPI bitmap
 * sized from the control's actual size. It exposes a copy of that bitmap as UcSource, together
 * with the control's size and the primary screen's bounds, for the preview window to bind. Print
 * asks for a printer, prints the live visual again rather than the bitmap, and closes the preview
 * window.
 */
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using QTSAKlient2.Views.Others;
using Screen = System.Windows.Forms.Screen;
using Size = System.Windows.Size;

namespace QTSAKlient2.ViewModels.Others
{
	public class PrintPreviewViewModel : BaseViewModel
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Atrributes

		private MainWindowViewModel _vmMainWin;
		private PrintPreviewView _printPreviewView;

		private ImageSource _ucSource;
		private double _windowMaxWidth;
		private double _windowMaxHeight;
		private double _imageWidth;
		private double _imageHeight;
		
		#endregion

		public PrintPreviewViewModel(MainWindowViewModel vmMainWin, PrintPreviewView printPreviewView)
		{
			this._vmMainWin = vmMainWin;
			this._printPreviewView = printPreviewView;

			// Casting to int truncates fractional sizes, e.g. 640.7 becomes 640 pixels; at 96 DPI
			// one pixel equals one device-independent unit.
			var bitMap = new RenderTargetBitmap((int)_vmMainWin.CurrentUserControl.ActualWidth, (int)_vmMainWin.CurrentUserControl.ActualHeight, 96, 96, PixelFormats.Pbgra32);
			// An exact type check, so a subclass of TimeStampDetailsView is rendered whole.
			if (_vmMainWin.CurrentUserControl.GetType() == typeof(TimeStampDetailsView))
			{
				TimeStampDetailsView tempView = (TimeStampDetailsView)_vmMainWin.CurrentUserControl;
            
				bitMap.Render(tempView.PrintableArea);
			}
			else
				bitMap.Render(_vmMainWin.CurrentUserControl);

			UcSource = bitMap.Clone();
			// These bounds come from Windows Forms in physical pixels, which differ from WPF units
			// when display scaling is not 100%.
			WindowMaxHeight = Screen.PrimaryScreen.Bounds.Height;
			ImageHeight = _vmMainWin.CurrentUserControl.ActualHeight;
			WindowMaxWidth = Screen.PrimaryScreen.Bounds.Width;
			ImageWidth = _vmMainWin.CurrentUserControl.ActualWidth;

			CommandPrint = new CommandGeneric(Print);
		}

		#region Properties

		public ImageSource UcSource
		{
			get { return _ucSource; }
			set
			{
				_ucSource = value;
				OnPropertyChanged("UcSource");

			}
		}

		public double WindowMaxWidth { get { return _windowMaxWidth; } set { _windowMaxWidth = value ; OnPropertyChanged("WindowMaxWidth"); } }

		public double WindowMaxHeight { get { return _windowMaxHeight; } set { _windowMaxHeight = value; OnPropertyChanged("WindowMaxHeight"); } }

		public double ImageWidth { get { return _imageWidth; } set { _imageWidth = value; OnPropertyChanged("ImageWidth"); } }

		public double ImageHeight { get { return _imageHeight; } set { _imageHeight = value; OnPropertyChanged("ImageHeight"); } }

		public ICommand CommandPrint { get; set; }

		#endregion
		
		#region CommandUse

		public void Print()
		{
			try
			{
				var printDia = new PrintDialog();
				// ShowDialog gives false or null when the user cancels; the preview then stays
				// open.
				bool? showPrintDialog = printDia.ShowDialog();
				if (showPrintDialog != null && showPrintDialog.Value)
				{
					// Uses the same choice of visual as the constructor, so the printout matches
					// what the preview showed.
					if (_vmMainWin.CurrentUserControl.GetType() == typeof(TimeStampDetailsView))
					{
						TimeStampDetailsView tempView = (TimeStampDetailsView)_vmMainWin.CurrentUserControl;
						printDia.PrintVisual(tempView.PrintableArea, Properties.Resources.MainWindowVM_PrintCurrentWindow);
					}
					else
						printDia.PrintVisual(_vmMainWin.CurrentUserControl, Properties.Resources.MainWindowVM_PrintCurrentWindow);
					_printPreviewView.Close();
				}
			}
			catch (Exception ex)
			{
				// Closes the preview before rethrowing, so a failed print does not leave the
				// window open.
				_printPreviewView.Close();
				throw ex;
			}
		}

		#endregion
	}
}
