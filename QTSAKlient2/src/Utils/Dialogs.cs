/*
 * Shows a single-selection open-file dialog with the given title and filter. It returns the chosen
 * path, or null for any result other than OK, such as Cancel.
 */
using System;
using System.Windows.Forms;

namespace QTSAKlient2.Utils
{
	public static class Dialogs
	{
		public static string GetFilePathFromOpenFileDialog(string title, string filter)
		{
			try
			{
				using (var openFileDialog = new OpenFileDialog())
				{
					openFileDialog.Title = title;
					openFileDialog.Filter = filter;
					openFileDialog.Multiselect = false;

					if (openFileDialog.ShowDialog() == DialogResult.OK)
						return openFileDialog.FileName;
					else
						return null;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
