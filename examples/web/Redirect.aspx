<%@ Page Language="C#" %>
<%-- 3. Redirect.RedirectTo: ?destino=page[&retorno=1][&ReturnUrl=...] --%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        RENLEREN.Common.WebHelpers.Redirect.RedirectTo(Request.QueryString["destino"] ?? "Default.aspx", Request.QueryString["retorno"] == "1");
    }
</script>
