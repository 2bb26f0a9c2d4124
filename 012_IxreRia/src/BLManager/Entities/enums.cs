/*
 * Small enums for font weight, category visibility and kinds of custom device background image;
 * each first member is zero.
 */
namespace IxreRia.BLManager.Entities
{
    public enum FontWeightEnum
    {
        Normal,
        Bold
    }

    public enum CategoryStateEnum
    {
        Visible,
        Hidden
    }
    
    public enum CustomDeviceDataTypeEnum
    {
        MLGSenseiBackgroundImage,
        GW2MouseBackgroundImage,
        CSGOMouseBackgroundImage,
        DoTA2MouseBackgroundImage
    }
}
