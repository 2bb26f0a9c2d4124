namespace IxreRia
{
    /// <summary>
    /// Close sits alongside Yes, No, Ok and Cancel as its own result.
    /// </summary>
    public enum WPFMessageBoxResult { Yes, No, Ok, Cancel, Close }
}

namespace IxreRia.Utils
{
    public enum WPFMessageBoxButtons { YesNo, YesNoCancel, OKCancel, OKClose, OK, Close, ContinueCancel }
    /// <summary>
    /// OK appears as an icon choice as well as a button.
    /// </summary>
    public enum WPFMessageBoxImage { Information, Question, Error, OK, Alert, Default }
}
