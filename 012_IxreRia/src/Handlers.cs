/*
 * Declares delegates for UI events such as offering to save, reloading panels and selecting
 * actions or hotspots. Four message-box delegates return the user's answer, and the combo result
 * struct pairs that answer with a show-next-time flag.
 */
using IxreRia.BLManager.Entities;
using IxreRia.Utils;
using Action = IxreRia.BLManager.Entities.Action;

namespace IxreRia
{
    public delegate void OfferToSaveEventHandler();

    public delegate void ReloadProfileCategoriesPanelEventHandler();

    public delegate void ReloadMappingsEventHandler(bool setForSave);

    public delegate void SelectActionEventHandler(Action action, bool forEdit);

    public delegate void SelectHotSpotEventHandler(Mapping m);

    public delegate void ReloadDeviceListEventHandler();

    public delegate void DiabloIIIDeviceConnectedHandler();

    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler(string message);

    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler2(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image);

    /// <summary>
    /// Same as the enum variant, but button and image are passed as ints.
    /// </summary>
    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler3(string message, int button, int image);

    public delegate WPFMessageBoxComboResult ShowResultMessageBoxFromOtherThreadEventHandler4(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image,
                                                                                     bool showCheckbox);

    /// <summary>
    /// Its default value has Result Yes, the zero member, and ShowNextTime false.
    /// </summary>
    public struct WPFMessageBoxComboResult
    {
        public WPFMessageBoxResult Result;
        public bool ShowNextTime;
    }
}
