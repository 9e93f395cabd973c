using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OCR_RENAMER.Tests
{
    public class RunTests
    {
        /// <summary>
        /// A white page with black lines of text inside the band that GetTextFromFile reads: from
        /// half the width, 6/16 of it wide, the top 3/16 of the height.
        /// </summary>
        private static void Page(string file, params string[] lines)
        {
            using (var page = new Bitmap(2000, 2000))
            using (var g = Graphics.FromImage(page))
            using (var font = new Font("DejaVu Sans", 48, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    g.DrawString(lines[i], font, Brushes.Black, 1020, 20 + 80 * i);
                }
                page.Save(file, ImageFormat.Png);
            }
        }

        private static void Choose(Form1 form, string origin, string dest)
        {
            form.TypeAndSave("txt_origin", "btn_save_origin", origin);
            form.TypeAndSave("txt_dest", "btn_save_dest", dest);
            form.Get<NumericUpDown>("numUD").Value = 2024;
        }

        /// <summary>
        /// Clicks Comenzar and waits for the run's last message and for the end of the run.
        /// </summary>
        private static void Comenzar(Form1 form, string lastMessage, string endLabel = null) =>
            Ui.Answer(() => form.Get<Button>("btn_start").PerformClick(),
                m => m.Contains(lastMessage) && (endLabel == null || form.logBox.Text == endLabel));

        [Fact]
        public void ComenzarRenamesAndMovesEachPageAndSendsUnreadableOnesToErrores()
        {
            string origin = Ui.NewFolder(), dest = Ui.NewFolder();
            Page(Path.Combine(origin, "factura.png"), "Factura A", "N° 00001-00001234", "Fecha 12/03/2024");
            Page(Path.Combine(origin, "blanco1.png"));
            Page(Path.Combine(origin, "blanco2.png"));
            Ui.OnFormThread(form =>
            {
                Choose(form, origin, dest);
                // Mono, as Windows under a debugger, then refuses a control set off the form's thread.
                // It is off for the later runs: Mono's message box from the worker disables the window.
                Control.CheckForIllegalCrossThreadCalls = true;
                Comenzar(form, "No se pudieron procesar 1 archivos.\nProbablemente ya fueron procesados y éstos sean duplicados.",
                    "Se han procesado 2 de 3 archivos.\n\nListo para continuar.");
                Control.CheckForIllegalCrossThreadCalls = false;

                Assert.Equal(new[] { Path.Combine(dest, "12-03-2024 FA 00001-00001234.png") }, Directory.GetFiles(dest));
                Assert.Equal(new[] { "ERRORFECHA ERRORDOCUMENTO -ERRORNUMERO-(1).png", "ERRORFECHA ERRORDOCUMENTO -ERRORNUMERO-.png" },
                    Directory.GetFiles(Path.Combine(dest, "ERRORES")).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Empty(Directory.GetFiles(origin));

                // A file that is not an image, after a page was read, has no title of its own.
                Page(Path.Combine(origin, "factura2.png"), "Factura B", "N° 00002-00012345", "Fecha 05.06.2024");
                Comenzar(form, "Terminado.");
                File.WriteAllText(Path.Combine(origin, "nota.txt"), "");
                Comenzar(form, "Terminado.", "Se han procesado 1 de 1 archivos.\n\nListo para continuar.");
                Assert.True(File.Exists(Path.Combine(dest, "ERRORES", "ERRORFECHA ERRORDOCUMENTO -ERRORNUMERO-.txt")));
            });
        }

        [Fact]
        public void RenameFileFollowsTheTitleRules()
        {
            Ui.OnFormThread(form =>
            {
                object ocr = Ui.Private(form, "ocr");
                ocr.GetType().GetField("inputYear").SetValue(ocr, 2024);
                var cases = new[]
                {
                    // A date with dots, and type B.
                    ("Factura B\nN° 00002-00012345\nFecha 05.06.2024", "05-06-2024 FB 00002-00012345"),
                    ("Presupuesto\nN° 00003-00004567\nFecha 12/03/2024", "12-03-2024 P 00003-00004567"),
                    ("Nota de Crédito A\nN° 00004-00001111\nFecha 12/03/2024", "12-03-2024 NC 00004-00001111"),
                    ("Remito\nN° 00005-00002222\nFecha 12/03/2024", "12-03-2024 ERRORDOCUMENTO 00005-00002222"),
                    // A misread zero in the date.
                    ("Factura A\nN° 00001-00001234\nFecha 1O/03/2024", "10-03-2024 FA 00001-00001234"),
                    // No year of the chosen one in the text.
                    ("Factura A\nN° 00001-00001234\nFecha 12/03/2023", "ERRORFECHA FA 00001-00001234"),
                    // No number.
                    ("Factura A\nFecha 12/03/2024", "12-03-2024 FA -ERRORNUMERO-"),
                    // The number last, with fewer than 16 characters after N°.
                    ("Factura A\nFecha 12/03/2024\nN° 00001-00001234", "12-03-2024 FA 00001-00001234"),
                    // The date first in the text, or its year among the first six characters.
                    ("12/03/2024\nN° 00001-00001234\nFactura A", "12-03-2024 FA 00001-00001234"),
                    ("1/3/2024\nN° 00001-00001234\nFactura A", "ERRORFECHA FA 00001-00001234"),
                    // A date with a single-digit day and month, shorter than ten characters.
                    ("Factura A\nN° 00001-00001234\nFecha:  1/3/2024", "ERRORFECHA FA 00001-00001234"),
                    // A number with five zeros after A00: one more character follows it.
                    ("Factura A\nA00002-00000077\nFecha 12/03/2024", "12-03-2024 FA A0002-00000077"),
                };
                FieldInfo textField = ocr.GetType().GetField("text", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo renameFile = ocr.GetType().GetMethod("RenameFile", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (var (text, title) in cases)
                {
                    textField.SetValue(ocr, text);
                    renameFile.Invoke(ocr, null);
                    Assert.Equal(title, Ui.Private(ocr, "title"));
                }
            });
        }

        [Fact]
        public void ComenzarStopsWithItsMessageOnAMissingOrEmptyFolder()
        {
            string origin = Ui.NewFolder(), dest = Ui.NewFolder(), missing = Path.Combine(dest, "no-existe");
            string page = Path.Combine(origin, "factura.png");
            File.WriteAllText(page, "");
            Ui.OnFormThread(form =>
            {
                Choose(form, missing, dest);
                Comenzar(form, "La carpeta de ORIGEN no existe.");

                Choose(form, origin, missing);
                Comenzar(form, "La carpeta de DESTINO no existe.");
                Assert.True(File.Exists(page));

                File.Delete(page);
                Choose(form, origin, dest);
                Comenzar(form, "No hay archivos para renombrar", "Se han procesado 0 de 0 archivos.\n\nListo para continuar.");
                Assert.Empty(Directory.GetFileSystemEntries(dest));
            });
        }
    }
}
