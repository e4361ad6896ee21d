/*
 * Web control that draws a 2D or 3D pie chart into a PNG file under ./WebCharts and writes an HTML
 * table with an img tag, plus a numbered legend when showLegend is set. The data series is kept in
 * session per control, and only rows whose share of the total exceeds minPercent get their own
 * slice. In the 2D chart the leftover share becomes a white remainder slice, which the legend
 * lists as "altro", and the slice and legend numbers match because both walk the rows in the same
 * order with the same filter. Each render also deletes chart PNGs older than one hour.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace CyraVo {
    [DefaultProperty("Tipo")]
    [ToolboxData("<{0}:pieChart runat=server></{0}:pieChart>")]
    public class pieChart : WebControl {
        protected int _height = 250;
        protected int _width = 250;
        protected int _padding = 3;
        protected bool _showLegend = true;
        /// <summary>
        /// A fraction of the total: 0.05 means a row needs more than 5% of the sum to be drawn or
        /// listed on its own.
        /// </summary>
        protected float _minPercent = 0.05F;
        ChartType tipoPie;
        [DefaultValue(ChartType.due_D)]
        [Category("Pie Common")]
        [Description("Tipo di grafico a torta da creare  (2d/3d)")]
        public ChartType Tipo {
            get { return tipoPie; }
            set { tipoPie = value; }
        }
        public int width {
            get { return _width; }
            set { _width = value; }
        }
        public int height {
            get { return _height; }
            set { _height = value; }
        }
        public int padding {
            get { return _padding; }
            set { _padding = value; }
        }
        public bool showLegend {
            get { return _showLegend; }
            set { _showLegend = value; }
        }
        public float minPercent {
            get { return _minPercent; }
            set { _minPercent = value; }
        }
        public DataLayer_generic.serieDatiDataTable serie {
            // una voce di sessione per ogni grafico della pagina
            get { return (DataLayer_generic.serieDatiDataTable)HttpContext.Current.Session["serie" + UniqueID]; }
            set { HttpContext.Current.Session["serie" + UniqueID] = value; }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Text {
            get {
                String s = (String)ViewState["Text"];
                return ((s == null) ? String.Empty : s);
            }

            set {
                ViewState["Text"] = value;
            }
        }

        protected override void RenderContents(HtmlTextWriter output) {

            // The bitmap is filled white first so that any area not covered by slices stays white.
            Bitmap objBitmap = new Bitmap(width, height);
            Graphics objGraphics = Graphics.FromImage(objBitmap);// Creates a Graphics object to work with on the Bitmap

            objGraphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White), 0, 0, width, height);

            if (tipoPie == ChartType.tre_D) {
                Draw3DPieChart(ref objGraphics);
            } else {
                Draw2DPieChart(ref objGraphics);
            }

            // Tick count plus a GUID gives a new file name on every render; the relative path is
            // mapped to disk for saving and written as-is into the img src.
            string outFile = string.Format("./WebCharts/{0}_{1}.png", DateTime.Now.Ticks, Guid.NewGuid().ToString("N"));
            objBitmap.Save(HttpContext.Current.Server.MapPath(outFile), System.Drawing.Imaging.ImageFormat.Png);
            objGraphics.Dispose();
            objBitmap.Dispose();
            // writing HTML
            output.Write("<table><tr><td>");
            output.Write(string.Format("<img src=\"{0}\" />", outFile));
            if (_showLegend) {
                output.Write("</td><td align=\"left\">");
                output.Write(drawLegend());
            }
            output.Write("</td></tr></table>");

            // pulizia file > 1 ora
            fileMover fileMV = new fileMover("./WebCharts/", "./logs/");
            foreach (DataLayer_generic.filesRow riga in fileMV.elencoFiles("*.png")) {
                if (riga.dataCreaz <= DateTime.Now.AddHours(-1)) {
                    fileMV.eliminaFile(riga.Nome);
                }
            }
        }

        protected string drawLegend() {
            string answ = "";
            int j = 1;
            double itemSum = 1;
            if (serie != null) {
                try {
                    itemSum = Convert.ToDouble(serie.Compute(" SUM(valore)", ""));
                    double sogliaDGraf = 0;
                    foreach (DataLayer_generic.serieDatiRow riga in serie) {
                        if ((riga.valore / itemSum) > _minPercent) {
                            answ += string.Format("{2}) {0:#%} {1}<br />", riga.valore / itemSum, HttpUtility.HtmlEncode(riga.label), j);
                            j++;
                            sogliaDGraf += riga.valore;
                        }
                    }
                    if (sogliaDGraf < itemSum) {
                        answ += string.Format("{2}) {0:#%} {1}<br />", (itemSum - sogliaDGraf) / itemSum, "altro", j);
                    }

                } catch { }
            }
            return answ;
        }

        protected void Draw2DPieChart(ref System.Drawing.Graphics objGraphics) {
            double itemSum = 1;
            if (serie != null) {
                try {
                    // recupero sum
                    itemSum = Convert.ToDouble(serie.Compute(" SUM(valore)", ""));
                    // angolo partenza
                    double angoloPartenza = 0;
                    double angoloSlice;
                    // posizone x,y testo
                    float x;
                    float y;

                    // linea costruzione
                    float lx, ly;
                    // centro e raggio
                    float cx, cy, rx;

                    int counter = 1;

                    System.Drawing.SolidBrush myBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                    objGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    System.Drawing.SolidBrush blackBrush = new System.Drawing.SolidBrush(Color.Black);
                    System.Drawing.Font fStandard = new Font("Verdana,Arial", 10);

                    //identify the center
                    cx = (float)(width / 2) - _padding;
                    cy = (float)(height / 2) - _padding;
                    rx = width / 2 - _padding;

                    System.Drawing.Pen blackPen = new System.Drawing.Pen(Color.Black);
                    foreach (DataLayer_generic.serieDatiRow riga in serie) {
                        if ((riga.valore / itemSum) > _minPercent) {
                            // A share becomes degrees, e.g. 0.30 gives 108°; angles start at 0 and
                            // run clockwise from the positive x-axis as GDI+ measures them.
                            angoloSlice = (riga.valore / itemSum) * 360.0; // Prendo la percentuale dello slice e mi ricavo l'angolo sotteso
                            myBrush.Color = colorFromString(riga.colore);
                            objGraphics.FillPie(myBrush, 0, 0, width - 2 * _padding, height - 2 * _padding, (float)angoloPartenza, (float)angoloSlice);

                            // trovo il punto dove finisce la linea di divisione tra spicchi
                            lx = (float)(cx + Math.Cos(angoloPartenza / 180 * Math.PI) * rx);
                            ly = (float)(cy + Math.Sin(angoloPartenza / 180 * Math.PI) * rx);
                            objGraphics.DrawLine(blackPen, cx, cy, lx, ly);
                            // trovo il centro dello spicchio per mettere il testo
                            x = (float)(width / 2 - 2 * _padding + Math.Cos((angoloPartenza + angoloSlice / 2) / 180 * Math.PI) * (width / 3));
                            y = (float)(height / 2 - 2 * _padding + Math.Sin((angoloPartenza + angoloSlice / 2) / 180 * Math.PI) * (height / 3));

                            //draw text for this slice
                            objGraphics.DrawString(counter.ToString(), fStandard, blackBrush, x, y);
                            counter++;
                            angoloPartenza = angoloPartenza + angoloSlice;
                        }
                    }
                    // The remaining angle left by filtered-out rows is filled white and gets the
                    // next number, which the legend labels "altro".
                    if (angoloPartenza < 360) {// spacer
                        angoloSlice = 360 - angoloPartenza;
                        myBrush.Color = Color.White;
                        objGraphics.FillPie(myBrush, 0, 0, width - 2 * _padding, height - 2 * _padding, (float)angoloPartenza, (float)angoloSlice);

                        lx = (float)(cx + Math.Cos(angoloPartenza / 180 * Math.PI) * rx);
                        ly = (float)(cy + Math.Sin(angoloPartenza / 180 * Math.PI) * rx);
                        objGraphics.DrawLine(blackPen, cx, cy, lx, ly);
                        x = (float)(width / 2 - 2 * _padding + Math.Cos((angoloPartenza + angoloSlice / 2) / 180 * Math.PI) * (width / 3));
                        y = (float)(height / 2 - 2 * _padding + Math.Sin((angoloPartenza + angoloSlice / 2) / 180 * Math.PI) * (height / 3));

                        //draw text for this slice
                        objGraphics.DrawString(counter.ToString(), fStandard, blackBrush, x, y);
                    }
                    // draw central line
                    objGraphics.DrawLine(blackPen, cx, cy, cx + rx, cy);

                    // draw pie border
                    objGraphics.DrawEllipse(blackPen, 0, 0, width - 2 * _padding, height - 2 * _padding);
                    myBrush.Dispose();
                    blackBrush.Dispose();
                    fStandard.Dispose();
                    blackPen.Dispose();
                } catch { }
            }
        }

        protected void Draw3DPieChart(ref System.Drawing.Graphics objGraphics) {
            int j;
            int start_x = _padding;
            int start_y = _padding;
            // The 3D edge depth in pixels; the pie height is reduced by this amount so the stacked
            // layers fit inside the bitmap.
            int spessore = 10; // altezza del bordo 3D
            float start_angle; // inizio dello slice
            float sweep_angle; // ampiezza dello slice
            double itemSum = 1;
            if (serie != null) {
                try {
                    itemSum = Convert.ToDouble(serie.Compute(" SUM(valore)", ""));
                    objGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    // dal basso verso l'alto: il bordo 3D ("dish") a strati tratteggiati, poi (j = 0) il piano degli slice
                    for (j = spessore; j >= 0; j--) {
                        start_angle = 0;
                        foreach (DataLayer_generic.serieDatiRow riga in serie) {
                            if ((riga.valore / itemSum) > _minPercent) {
                                sweep_angle = (float)(riga.valore / itemSum * 360.0);
                                using (Brush myBrush = j == 0 ? (Brush)new SolidBrush(colorFromString(riga.colore)) : new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent50, colorFromString(riga.colore))) {
                                    objGraphics.FillPie(myBrush, start_x, start_y + j, width - 2 * _padding, height - 2 * _padding - spessore, start_angle, sweep_angle);
                                }
                                start_angle += sweep_angle;
                            }
                        }
                    }
                } catch { }
            }
        }

        protected Color colorFromString(string colore) {
            int r = 0;
            int g = 0;
            int b = 0;

            // Only the "#RRGGBB" form is parsed, e.g. "#FF8000" gives (255,128,0); any other
            // length or prefix gives black. Invalid hex digits or a null string throw, and the
            // drawing methods' catch then ends the chart.
            if (colore.StartsWith("#") && colore.Length == 7) {
                r = HexToInt(colore.Substring(1, 2));
                g = HexToInt(colore.Substring(3, 2));
                b = HexToInt(colore.Substring(5, 2));
            }
            return Color.FromArgb(r, g, b);
        }

        protected string IntToHex(int number) {
            // Lowercase hex with no padding, e.g. 10 gives "a" and 255 gives "ff".
            return String.Format("{0:x}", number);
        }

        protected int HexToInt(string hexString) {
            return Int32.Parse(hexString, System.Globalization.NumberStyles.HexNumber, null);
        }
    }
}
