/*
 * Lets a property grid edit a file path through a save-file dialog that opens on the current path.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace AudioConverter.Lib
{
    /// <summary>
    /// Edits the destination file with a save-file dialog.
    /// </summary>
    public class FileSaveAsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // The modal style makes the grid show a button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.FileName = value as string;
                // If the dialog is cancelled, the old value is returned unchanged.
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.FileName;
            }
            return value;
        }
    }
}
