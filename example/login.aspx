<%@ Page Language="C#" Inherits="CyraVo.UserPage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["logout"] == "1")
        {
            CyraVo.user_std.UtSn.logOffUtente();
            Session.Abandon();
        }
    }

    protected void accedi_Click(object sender, EventArgs e)
    {
        if (CyraVo.user_std.UtSn.startUpUtentePwd(utente.Text, password.Text))
        {
            string prossima = Session["nextPage"] as string;
            Response.Redirect(string.IsNullOrEmpty(prossima) ? "Default.aspx" : prossima + ".aspx");
        }
        else
        {
            messaggio.Text = traduci("LOGIN_ERRATO");
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Login</title></head>
<body>
  <form id="modulo" runat="server">
    <p>Utente <asp:TextBox id="utente" runat="server" /></p>
    <p>Password <asp:TextBox id="password" TextMode="Password" runat="server" /></p>
    <asp:Button id="accedi" Text="Accedi" OnClick="accedi_Click" runat="server" />
    <p><asp:Label id="messaggio" CssClass="errore" runat="server" /></p>
  </form>
</body>
</html>
