/*
 * Message box results, buttons and images for the message box delegates; OK, OkCancel, OkClose,
 * Ok, Warning and Exclamation are aliases of other members.
 */
namespace IxreRia
{
    public enum WPFMessageBoxResult { Yes, No, Ok, Cancel, Close, None, Save, OK = Ok }
}

namespace IxreRia.Utils
{
    public enum WPFMessageBoxButtons { YesNo, YesNoCancel, OKCancel, OKClose, OK, Close, ContinueCancel, OkCancel = OKCancel, OkClose = OKClose, Ok = OK }
    public enum WPFMessageBoxImage { Information, Question, Error, OK, Alert, Default, None, Warning = Alert, Exclamation = Alert }
}
