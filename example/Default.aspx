<%@ Page Language="C#" Inherits="CyraVo.UserPage" %>
<%@ Register TagPrefix="es" TagName="Pannello" Src="~/Pannello.ascx" %>
<!DOCTYPE html>
<html>
<head><title>BackEnd - esempio</title></head>
<body>
  <form id="modulo" runat="server">
    <es:Pannello id="pannello" runat="server" />
  </form>
</body>
</html>
