/*
 * Three skin choices, passed by SkinRequestHandler; SSE is zero, the default.
 */
namespace IxreRia.BLManager
{
    public enum SkinRequestEnum
    {
        SSE,
        D3,
        WoW
    }
}
