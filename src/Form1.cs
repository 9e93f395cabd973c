/*
 * Builds the renamer's window in code and keeps its settings in step with the OCR object it owns.
 * The constructor creates that OCR object first and then the controls, which take their starting
 * text from its path, destPath and fileState. Folder dialogs, the Guardar buttons and leaving a
 * path box copy the chosen paths into the OCR object, and the year box sets its inputYear. Each of
 * these changes rewrites configuracion.txt in the working directory. The Comenzar button stays
 * disabled until both paths have been saved and the year has been changed, and it then starts the
 * OCR run.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OCR_RENAMER
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Shared with the OCR object, which reads path, destPath and inputYear during a run and
        /// writes its progress into logBox through this form.
        /// </summary>
        private OCR ocr;
        /// <summary>
        /// The three lines written to configuracion.txt, in this order: year, source path,
        /// destination path.
        /// </summary>
        public string[] contenido = new string[3];
        /// <summary>
        /// Public so the OCR object can set its text, through Invoke from a worker thread and
        /// directly once a run has ended.
        /// </summary>
        public Label logBox;
        private NumericUpDown numUD;
        /// <summary>
        /// The three conditions allOkBtn checks before enabling the start button. Each flag is only
        /// ever set to true, never cleared.
        /// </summary>
        private bool bOrigin, bDest, bDate;
        private TextBox txt_origin, txt_dest;
        private Button btn_start, btn_origin, btn_dest;
        public Form1()
        {
            // Created before the controls because InitializePaths and InitializeLogBox read its
            // path, destPath and fileState for their starting text.
            ocr = new OCR(this);

            InitializeComponent();
            ConfigureForm();
            InitializeButtons();
            InitializePaths();
            InitializeLogBox();

            // Writes the configuration once at startup. See SaveConfiguration for what is written
            // when the file does not exist yet.
            SaveConfiguration();

        }

        private void ConfigureForm()
        {
            this.BackColor = Color.White;
            this.Name = "form_OCR_Renamer";
            this.Text = "OCR Renamer - Example Author";
            // The icon is loaded from a path relative to the working directory, so the constructor
            // throws if images/icon.ico is not there.
            this.Icon = new Icon("images/icon.ico");
        }

        private void InitializePaths()
        {
            // Starts with ocr.path, so the box shows C:\Users\ until a folder is chosen or typed.
            txt_origin = new TextBox
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                BorderStyle = BorderStyle.FixedSingle,
                Size = new Size(560, 30),
                Location = new Point(80, 60),
                Font = new Font("Arial", 12F),
                Name = "txt_origin",
                Text = ocr.path
            };
            this.Controls.Add(txt_origin);


            txt_dest = new TextBox
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                BorderStyle = BorderStyle.FixedSingle,
                Size = new Size(560, 30),
                Location = new Point(80, 160),
                Font = new Font("Arial", 12F),
                Name = "txt_dest",
                Text = ocr.destPath
            };
            this.Controls.Add(txt_dest);


            numUD = new NumericUpDown();
            numUD.ThousandsSeparator = false;
            numUD.Hexadecimal = false;
            numUD.BackColor = Color.FromArgb(255, 193, 94);
            numUD.ForeColor = Color.FromArgb(33, 33, 33);
            numUD.Size = new Size(80, 30);
            numUD.Location = new Point(360, 200);
            numUD.Font = new Font("Arial", 12F);
            numUD.Name = "numUD";
            numUD.Text = numUD.Value.ToString();
            numUD.Minimum = 0;
            numUD.Maximum = 9999;
            // The year is set before the ValueChanged handlers are attached further down, so this
            // default neither sets bDate nor calls ChangeYear. The user has to change the value
            // before the start button can become available.
            numUD.Value = DateTime.Now.Year;
            this.Controls.Add(numUD);

            Label labelNum = new Label()
            {
                BackColor = Color.Transparent,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(300, 30),
                Location = new Point(80, 202),
                Font = new Font("Arial", 12F),
                Name = "labelNum",
                Text = "Seleccione el año de sus documentos."
            };
            this.Controls.Add(labelNum);


            btn_origin = new Button
            {
                BackColor = Color.FromArgb(255, 193, 94),
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(650, 30),
                Location = new Point(80, 20),
                Font = new Font("Arial", 12F),
                Name = "btn_origin",
                Text = "Seleccione el origen de sus archivos",
            };
            this.Controls.Add(btn_origin);


            btn_dest = new Button
            {
                BackColor = Color.FromArgb(255, 193, 94),
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(650, 30),
                Location = new Point(80, 120),
                Font = new Font("Arial", 12F),
                Name = "btn_dest",
                Text = "Seleccione el destino de sus archivos",
            };
            this.Controls.Add(btn_dest);


            Button btn_save_origin = new Button
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(80, 28),
                Location = new Point(650, 60),
                Font = new Font("Arial", 12F),
                Name = "btn_save_origin",
                Text = "Guardar",
            };
            this.Controls.Add(btn_save_origin);


            Button btn_save_dest = new Button
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(80, 28),
                Location = new Point(650, 160),
                Font = new Font("Arial", 12F),
                Name = "btn_save_dest",
                Text = "Guardar",
            };
            this.Controls.Add(btn_save_dest);


            btn_origin.Click += Select_origin;
            btn_dest.Click += Select_dest;
            btn_save_origin.Click += Save_origin;
            btn_save_dest.Click += Save_dest;
            // Leaving a path box commits its text the same way as its Guardar button does, so a
            // typed path counts as saved without a click.
            txt_origin.LostFocus += Save_origin;
            txt_dest.LostFocus += Save_dest;
            txt_origin.MouseEnter += txt_origin_Enter;
            txt_origin.MouseLeave += txt_origin_Leave;
            txt_dest.MouseEnter += txt_dest_Enter;
            txt_dest.MouseLeave += txt_dest_Leave;
            // Both handlers run on every change: valueChanged marks the year as chosen, then
            // ChangeYear copies the year to the OCR object and saves it.
            numUD.ValueChanged += valueChanged;
            numUD.ValueChanged += ChangeYear;
        }

        private void InitializeButtons()
        {
            // Stays disabled until allOkBtn finds all three flags set.
            btn_start = new Button
            {
                Enabled = false,
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(110, 40),
                Location = new Point(500, 330),
                Font = new Font("Arial", 12F),
                Name = "btn_start",
                Text = "Comenzar",
            };
            this.Controls.Add(btn_start);


            Button btn_help = new Button
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(110, 40),
                Location = new Point(620, 330),
                Font = new Font("Arial", 12F),
                Name = "btn_help",
                Text = "Ayuda",
            };
            this.Controls.Add(btn_help);


            Button btn_path_origin = new Button
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(110, 40),
                Location = new Point(80, 330),
                Font = new Font("Arial", 12F),
                Name = "btn_path_origin",
                Text = "Origen",
            };
            this.Controls.Add(btn_path_origin);


            Button btn_path_dest = new Button
            {
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 33, 33),
                Size = new Size(110, 40),
                Location = new Point(200, 330),
                Font = new Font("Arial", 12F),
                Name = "btn_path_dest",
                Text = "Destino",
            };
            this.Controls.Add(btn_path_dest);


            btn_path_origin.Click += Btn_path_origin;
            btn_path_dest.Click += Btn_path_dest;
            btn_start.Click += Btn_start;
            btn_help.Click += Btn_help;

        }

        private void InitializeLogBox()
        {
            // Starts with ocr.fileState, the ready message, and is later replaced by OCR progress
            // messages and the run summary.
            logBox = new Label()
            {
                ForeColor = Color.FromArgb(33, 33, 33),
                BackColor = Color.Transparent,
                Size = new Size(650, 60),
                Location = new Point(80, 240),
                Font = new Font("Arial", 12F),
                Name = "logBox",
                Text = ocr.fileState
            };
            this.Controls.Add(logBox);
        }

        private void Save_origin(object sender, EventArgs e)
        {
            // Only the default value is refused. Any other text, even a folder that does not
            // exist, is accepted here, and Run checks whether it exists later.
            if (txt_origin.Text != "C:\\Users\\")
            {
                ocr.path = txt_origin.Text;
                btn_origin.BackColor = Color.White;
                bOrigin = true;
                SaveConfiguration();
                allOkBtn();
            }
        }
        private void Save_dest(object sender, EventArgs e)
        {
            // Same check as Save_origin, applied to the destination box and the bDest flag.
            if (txt_dest.Text != "C:\\Users\\")
            {
                ocr.destPath = txt_dest.Text;
                btn_dest.BackColor = Color.White;
                bDest = true;
                SaveConfiguration();
                allOkBtn();
            }
        }

        private void Select_origin(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                folderBrowser.Description = "Selecciona una carpeta";
                folderBrowser.ShowNewFolderButton = true;

                try
                {
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        // Setting the box text from code raises no LostFocus, so a folder picked
                        // here is stored and saved but does not set bOrigin. Only Save_origin sets
                        // that flag.
                        txt_origin.Text = folderBrowser.SelectedPath;
                        ocr.path = folderBrowser.SelectedPath;
                        SaveConfiguration();
                    }
                    else
                    {
                        // Cancelling the dialog leaves the current path and the saved
                        // configuration unchanged.
                        MessageBox.Show("No se ha seleccionado ninguna carpeta.");
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
        }
        private void Select_dest(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                folderBrowser.Description = "Selecciona una carpeta";
                folderBrowser.ShowNewFolderButton = true;

                try
                {
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        txt_dest.Text = folderBrowser.SelectedPath;
                        ocr.destPath = folderBrowser.SelectedPath;
                        SaveConfiguration();
                    }
                    else
                    {
                        MessageBox.Show("No se ha seleccionado ninguna carpeta.");
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
        }

        private void Btn_path_origin(object sender, EventArgs e)
        {
            // With UseShellExecute the folder path is handed to the Windows shell, which opens the
            // folder for browsing.
            Process.Start(new ProcessStartInfo
            {
                FileName = ocr.path,
                UseShellExecute = true
            });
        }
        private void Btn_path_dest(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = ocr.destPath,
                UseShellExecute = true
            });
        }
        private void Btn_start(object sender, EventArgs e)
        {
            // Run is async void, so this call returns at Run's first await and the window stays
            // responsive while files are processed on a worker thread.
            ocr.Run();
        }
        private void Btn_help(object sender, EventArgs e)
        {
            try
            {
                // ayuda.txt is resolved against the working directory and opened with its
                // associated program. A missing file or a missing association ends up in the
                // message box below.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "ayuda.txt",
                    UseShellExecute = true
                });
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
        private void ChangeYear(object sender, EventArgs e)
        {
            // The box is limited to 0–9999, so the value always fits Convert.ToInt16.
            ocr.inputYear = Convert.ToInt16(numUD.Value);
            // When configuracion.txt does not exist, this line is the only thing that puts the
            // year into the file, because SaveConfiguration then writes contenido unchanged.
            contenido[0] = ocr.inputYear.ToString();
            SaveConfiguration();
        }

        private void SaveConfiguration()
        {
            string contenidoTotal;
            // The entries are refreshed from the OCR object only when the file already exists.
            // Otherwise contenido is written as it stands, and a null entry becomes an empty line
            // because null + "\n" is just "\n".
            if (File.Exists("configuracion.txt"))
            {
                contenido[0] = ocr.inputYear.ToString();
                contenido[1] = ocr.path;
                contenido[2] = ocr.destPath;
            }

            contenidoTotal = "";
            foreach (var linea in contenido)
            {
                contenidoTotal += linea + "\n";
            }
            // The whole file is overwritten each time, and its three lines end in \n rather than
            // the platform line break.
            File.WriteAllText("configuracion.txt", contenidoTotal);
        }

        private void txt_origin_Enter(object sender, EventArgs e)
        {
            // Light blue highlight while the mouse is over the box. The Leave handlers restore
            // white.
            txt_origin.BackColor = Color.FromArgb(227, 242, 253);
        }

        private void txt_origin_Leave(object sender, EventArgs e)
        {
            txt_origin.BackColor = Color.White;
        }

        private void txt_dest_Enter(object sender, EventArgs e)
        {
            txt_dest.BackColor = Color.FromArgb(227, 242, 253);
        }

        private void txt_dest_Leave(object sender, EventArgs e)
        {
            txt_dest.BackColor = Color.White;
        }
        private void valueChanged(object sender, EventArgs e)
        {
            // Orange marks a choice still to be made and white marks it as made, the same
            // convention the two path buttons follow.
            numUD.BackColor = Color.White;

            bDate = true;

            allOkBtn();
        }

        private void allOkBtn()
        {
            // This method only ever enables the button. Nothing shown disables it again, so once
            // enabled it stays enabled for the rest of the session.
            if (bOrigin && bDest && bDate)
            {
                btn_start.Enabled = true;
                btn_start.BackColor = Color.FromArgb(117, 240, 122);
                btn_start.FlatStyle = FlatStyle.Flat;
                btn_start.FlatAppearance.BorderColor = System.Drawing.Color.Gray;

            }
        }


    }
}
