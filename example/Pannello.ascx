<%@ Control Language="C#" Inherits="CyraVo.ApplicationUserControl" %>
<%@ Register TagPrefix="cv" Namespace="CyraVo" Assembly="BackEnd" %>
<%@ Import Namespace="System.Xml.Linq" %>
<script runat="server">
    // Page_Load di ApplicationUserControl: login, permessi, poi caricaDati
    protected override void caricaDati()
    {
        saluto.Text = traduci("BENVENUTO");
        nome.Text = CyraVo.user_std.UtSn.CognomeNome;
        menu.Text = menuHtml(CyraVo.user_std.UtSn.mappaSito);
        cdc.DataSource = new CyraVo.selettori().getSelCdCGer();
        cdc.DataTextField = "label";
        cdc.DataBind();
        var serie = new CyraVo.DataLayer_generic.serieDatiDataTable();
        serie.Rows.Add(50.0, "Produzione", "#3366cc");
        serie.Rows.Add(30.0, "Magazzino", "#dc3912");
        serie.Rows.Add(20.0, "Uffici", "#ff9900");
        torta.serie = serie;
    }

    // mappa del sito (mainMenu / menu / voce) come elenco HTML
    protected string menuHtml(string mappa)
    {
        var html = new System.Text.StringBuilder("<ul class=\"menu\">");
        foreach (XElement m in XElement.Parse(mappa).Elements("menu"))
        {
            html.AppendFormat("<li>{0}<ul>", HttpUtility.HtmlEncode((string)m.Attribute("title")));
            foreach (XElement v in m.Elements("voce"))
            {
                html.AppendFormat("<li><a href=\"{0}\">{1}</a></li>", ResolveUrl((string)v.Attribute("url")), HttpUtility.HtmlEncode((string)v.Attribute("title")));
            }
            html.Append("</ul></li>");
        }
        return html.Append("</ul>").ToString();
    }
</script>
<h1><asp:Label id="saluto" runat="server" /> <asp:Label id="nome" runat="server" /></h1>
<asp:Literal id="menu" runat="server" />
<h2>Centri di costo</h2>
<asp:BulletedList id="cdc" runat="server" />
<cv:pieChart id="torta" runat="server" />
<p><a href="login.aspx?logout=1">Esci</a></p>
