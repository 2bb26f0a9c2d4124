/*
 * Enumerations for PDF protection choices: password or certificate security, certification level,
 * and editing and printing permissions, most with explicit integer values.
 */
namespace BatchPDFCommand.Core
{
    /// <summary>
    /// SecurityLevel
    /// </summary>
    public enum SecurityLevel
    {
        PasswordSecurity,
        CertificateSecurity
    }

    /// <summary>
    /// CertifyLevel
    /// </summary>
    public enum CertifyLevel
    {
        NotCertified = 0,
        NoChangesAllowed = 1,
        FormFilling = 2,
        FormFillingAndAnnotations = 3
    }
    public enum EditingPermission
    {
        /// <summary>
        /// None is 0, so it is also the default of any unset EditingPermission field or variable.
        /// </summary>
        None = 0,
        ManipulatePages = 1,
        FillingSigning = 2,
        FillingSigningCommenting = 3,
        AllExceptPageExtraction = 4
    }
    /// <summary>
    /// PrintingPermission
    /// </summary>
    public enum PrintingPermission
    {
        None = 0,
        LowResolution = 1,
        HighResolution = 2

    }
}
