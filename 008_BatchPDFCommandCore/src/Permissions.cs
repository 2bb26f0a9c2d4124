/*
 * Holds the chosen document permissions and folds them into the iTextSharp PdfWriter permission
 * bit mask returned by AllPermissions. Printing and editing are each a single enum choice that
 * maps to a fixed set of flags, and values not listed in the switches add no bits.
 */
using iTextSharp.text.pdf;

namespace BatchPDFCommand.Core
{
    public class Permissions
    {
         public bool AllowCopyContent;
         public bool AllowScreenReader;
         public PrintingPermission PrintingPermission;
         public EditingPermission EditingPermission;

         public Permissions()
         {
         }

        public int AllPermissions
         {
             get
             {
                 // The mask starts at zero, so with every option false or left at its default
                 // nothing is granted.
                 int allPerm = 0;

                 if (AllowCopyContent)
                     allPerm |= PdfWriter.ALLOW_COPY;

                 if (AllowScreenReader)
                     allPerm |= PdfWriter.ALLOW_SCREENREADERS;

                 // HighResolution also sets degraded printing, so it grants everything
                 // LowResolution does.
                 switch (PrintingPermission)
                 {
                     case PrintingPermission.HighResolution:
                         allPerm |= PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_DEGRADED_PRINTING;
                         break;
                     case PrintingPermission.LowResolution:
                         allPerm |= PdfWriter.ALLOW_DEGRADED_PRINTING;
                         break;
                 }

                 // Every listed editing level sets ALLOW_ASSEMBLY, and each higher level adds
                 // flags on top; for example, FillingSigningCommenting yields fill-in, assembly
                 // and modify-annotations.
                 switch (EditingPermission)
                 {
                     case EditingPermission.ManipulatePages:
                         allPerm |= PdfWriter.ALLOW_ASSEMBLY;
                         break;
                     case EditingPermission.FillingSigning:
                         allPerm |= PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_ASSEMBLY;
                         break;
                     case EditingPermission.FillingSigningCommenting:
                         allPerm |= PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_ASSEMBLY | PdfWriter.ALLOW_MODIFY_ANNOTATIONS;
                         break;
                     case EditingPermission.AllExceptPageExtraction:
                         allPerm |= PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_ASSEMBLY | PdfWriter.ALLOW_MODIFY_ANNOTATIONS | PdfWriter.ALLOW_MODIFY_CONTENTS;
                         break;
                 }

                 return allPerm;
             }
         }
    }
}
