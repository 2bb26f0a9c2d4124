/*
 * Three platform kinds; Windows is zero and so the default.
 */
namespace IxreRia.Utils
{
    public enum OperatingSystemsEnum { Windows, Mac, Unsupported }
}
