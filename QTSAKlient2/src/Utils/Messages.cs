/*
 * Shows modal message boxes owned by a given window, using a localized caption and a box type for
 * each kind of message. The yes/no and OK/cancel variants report the user's choice as a bool, and
 * the others return nothing.
 */
using System.Windows;
using QTSAKlient2.Enums;
using QTSAKlient2.Views.Others;
using QTSAKlient2.Properties;

namespace QTSAKlient2.Utils
{
    internal class Messages
    {
        public static void MsgWarning(string text, Window owner)
        {
            MyMessageBoxView messageBox = new MyMessageBoxView(owner, Resources.Messages_Warning, text, MessageBoxTypes.Warning);
            messageBox.ShowDialog();
        }

        public static void MsgError(string text, Window owner)
        {           
            MyMessageBoxView messageBox = new MyMessageBoxView(owner, Resources.Messages_Error, text, MessageBoxTypes.Error);
            messageBox.ShowDialog();
        }

        public static bool MsgYesNo(string text, Window owner)
        {            
            MyMessageBoxView messageBox = new MyMessageBoxView(owner, Resources.Messages_Question, text, MessageBoxTypes.Question);
            messageBox.ShowDialog();
            // DialogResult is a nullable bool, so a box closed without a choice (null) is treated
            // the same as an explicit No (false).
            if (messageBox.DialogResult == true) return true;
            return false;
        }

        public static void MsgInfo(string text, Window owner)
        {            
            MyMessageBoxView messageBox = new MyMessageBoxView(owner, Resources.Messages_Info, text, MessageBoxTypes.Information);
            messageBox.ShowDialog();
        }

        public static bool MsgOkCancel(string text, Window owner)
        {            
            // Uses the Info caption together with the OkCancel box type, and returns true only
            // when DialogResult is true.
            MyMessageBoxView messageBox = new MyMessageBoxView(owner, Resources.Messages_Info, text, MessageBoxTypes.OkCancel);
            messageBox.ShowDialog();
            if (messageBox.DialogResult == true) return true;
            return false;
        }
    }
}
