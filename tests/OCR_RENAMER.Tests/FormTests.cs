/*
 * Checks the main window's start state and how its year and folder choices are written to
 * configuracion.txt as three newline-ended lines: year, origin, then destination. Each test runs
 * its body on the shared form thread through Ui.OnFormThread, using fresh temporary folders from
 * Ui.NewFolder. Comenzar is expected to become enabled only once both folders hold a chosen,
 * non-default path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace OCR_RENAMER.Tests
{
    public class FormTests
    {
        /// <summary>
        /// OnFormThread sets the current directory to this output folder before building the form,
        /// so this is the file the form reads and writes.
        /// </summary>
        private static readonly string Config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuracion.txt");

        [Fact]
        public void StartsReadyWithDefaultPathsAndWritesTheConfiguration()
        {
            // With no file on disk, the form starts from the default paths and writes back three
            // empty lines.
            File.Delete(Config);
            Ui.OnFormThread(form =>
            {
                Assert.Equal("C:\\Users\\", form.Get<TextBox>("txt_origin").Text);
                Assert.Equal("C:\\Users\\", form.Get<TextBox>("txt_dest").Text);
                Assert.False(form.Get<Button>("btn_start").Enabled);
                Assert.Equal("Todo listo para comenzar.", form.logBox.Text);
                Assert.Equal("\n\n\n", File.ReadAllText(Config));
            });
        }

        [Fact]
        public void TypedFoldersAndAChangedYearAreSavedAndEnableComenzar()
        {
            string origin = Ui.NewFolder(), dest = Ui.NewFolder();
            Ui.OnFormThread(form =>
            {
                var start = form.Get<Button>("btn_start");
                form.TypeAndSave("txt_origin", "btn_save_origin", origin);
                form.Get<NumericUpDown>("numUD").Value = 2024;
                // Changing the year alone rewrites the whole file, keeping the saved origin and
                // the default destination.
                Assert.Equal($"2024\n{origin}\nC:\\Users\\\n", File.ReadAllText(Config));
                // The destination box still holds the default: saving it does not count as chosen.
                form.Get<Button>("btn_save_dest").PerformClick();
                Assert.False(start.Enabled);

                // Leaving the box saves it as its Guardar does.
                var txtDest = form.Get<TextBox>("txt_dest");
                txtDest.Focus();
                txtDest.Text = dest;
                form.Get<TextBox>("txt_origin").Focus();
                // Pumping messages lets the focus change raise the destination box's leave
                // handling before the checks.
                Application.DoEvents();

                Assert.True(start.Enabled);
                Assert.Equal($"2024\n{origin}\n{dest}\n", File.ReadAllText(Config));
            });
        }

        [Fact]
        public void TheFolderDialogsFillTheBoxesAndTheConfiguration()
        {
            string origin = Ui.NewFolder(), dest = Ui.NewFolder();
            Ui.OnFormThread(form =>
            {
                foreach (var (button, box, folder, line) in new[] { ("btn_origin", "txt_origin", origin, 1), ("btn_dest", "txt_dest", dest, 2) })
                {
                    // The dialog is done once the box shows the folder; the pick sets the path on
                    // the FolderBrowserDialog found in the dialog's private owner field.
                    Ui.Answer(() => form.Get<Button>(button).PerformClick(), _ => form.Get<TextBox>(box).Text == folder, dialog =>
                    {
                        ((FolderBrowserDialog)Ui.Private(dialog, "owner")).SelectedPath = folder;
                        dialog.DialogResult = DialogResult.OK;
                    });
                    Assert.Equal(folder, File.ReadAllText(Config).Split('\n')[line]);
                }

                // Cancelling keeps the chosen folder and says so.
                var messages = Ui.Answer(() => form.Get<Button>("btn_origin").PerformClick(), m => m.Count == 1);
                // With no pick, Answer closes the dialog with no result, which the form treats as
                // a cancel.
                Assert.Equal("No se ha seleccionado ninguna carpeta.", messages[0]);
                Assert.Equal(origin, form.Get<TextBox>("txt_origin").Text);
            });
        }
    }
}
