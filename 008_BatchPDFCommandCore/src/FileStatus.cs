/*
 * Three states a file check can report: normal, in use, or not existing.
 */
namespace BatchPDFCommand.Core
{
    //COMMON FILES
    public enum FileStatus
    {
        Normal,
        InUse,
        NotExist
    }    
}
