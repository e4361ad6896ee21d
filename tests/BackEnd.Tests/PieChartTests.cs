/*
 * Tests the pie chart through a private subclass that exposes the legend text and renders the
 * chart onto a white bitmap of the chart's own width and height. A helper builds each series table
 * from flat triples of value, label and colour. The tests check three things: each instance keeps
 * its own series, legend labels come back HTML-encoded with their percentages, and sampled pixels
 * show the slice colours and a top border that is the same with one slice or two.
 */
using System.Drawing;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class PieChartTests : Prova
    {
        /// <summary>grafico di prova: espone legenda e disegno su una bitmap</summary>
        private class tortaProva : pieChart
        {
            public string legenda() => drawLegend();

            /// <summary>
            /// Clearing to white first means pixels the chart never paints compare equal across
            /// charts; any type other than tre_D takes the 2D path.
            /// </summary>
            public Bitmap disegna(ChartType tipo)
            {
                var bmp = new Bitmap(width, height);
                Graphics g = Graphics.FromImage(bmp);
                g.Clear(Color.White);
                if (tipo == ChartType.tre_D) Draw3DPieChart(ref g); else Draw2DPieChart(ref g);
                g.Dispose();
                return bmp;
            }
        }

        /// <summary>
        /// Reads the arguments three at a time as value, label and colour, so six arguments give
        /// two rows; a count that is not a multiple of three throws IndexOutOfRangeException on the
        /// last partial group.
        /// </summary>
        private static DataLayer_generic.serieDatiDataTable serie(params object[] righe)
        {
            var tab = new DataLayer_generic.serieDatiDataTable();
            for (int i = 0; i < righe.Length; i += 3) tab.Rows.Add(righe[i], righe[i + 1], righe[i + 2]);
            return tab;
        }

        public PieChartTests()
        {
            // xUnit builds a new instance for every test, so the web context is set up again
            // before each one.
            Web.Contesto();
        }

        [Fact]
        public void Ogni_grafico_ha_la_sua_serie_e_la_legenda_codifica_le_etichette()
        {
            // Two instances get different series; the legend of a must list only its own two rows,
            // numbered from 1, each followed by a br tag, with the markup in the label encoded.
            var a = new tortaProva { ID = "a" };
            var b = new tortaProva { ID = "b" };
            a.serie = serie(60.0, "<b>Prod</b>", "#ff0000", 40.0, "Mag", "#0000ff");
            b.serie = serie(100.0, "Uffici", "#00ff00");
            Assert.Equal("1) 60% &lt;b&gt;Prod&lt;/b&gt;<br />2) 40% Mag<br />", a.legenda());
            Assert.Equal("1) 100% Uffici<br />", b.legenda());
        }

        [Fact]
        public void Il_grafico_3D_disegna_gli_slice_della_serie_coi_loro_colori()
        {
            var t = new tortaProva { ID = "t", Tipo = ChartType.tre_D };
            t.serie = serie(60.0, "Prod", "#ff0000", 40.0, "Mag", "#0000ff");
            // The 60/40 split puts red on the lower half and blue on the upper half, so points 40
            // pixels below and above the centre fall inside one slice each.
            using (Bitmap bmp = t.disegna(t.Tipo))
            {
                // centro del piano: (125, 120); il rosso va da 0 a 216 gradi, il blu fino a 360
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(125, 160).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bmp.GetPixel(125, 80).ToArgb());
            }
        }

        [Fact]
        public void Il_grafico_2D_traccia_bordo_e_linee_una_volta_sola()
        {
            // Both charts total 100 with the same red, so the only drawing difference is the
            // dividing line between the two halves; the top band x 110..130, y 0..4 must match
            // pixel for pixel.
            var uno = new tortaProva { ID = "uno" };
            var due = new tortaProva { ID = "due" };
            uno.serie = serie(100.0, "Tutto", "#ff0000");
            due.serie = serie(50.0, "Meta", "#ff0000", 50.0, "Meta", "#ff0000");
            using (Bitmap b1 = uno.disegna(ChartType.due_D))
            using (Bitmap b2 = due.disegna(ChartType.due_D))
            {
                // in alto il bordo non ha né testi né linee di divisione: uguale con uno o due slice
                for (int x = 110; x <= 130; x++)
                {
                    for (int y = 0; y <= 4; y++)
                    {
                        Assert.Equal(b1.GetPixel(x, y).ToArgb(), b2.GetPixel(x, y).ToArgb());
                    }
                }
            }
        }
    }
}
