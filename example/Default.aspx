<%@ Page Language="C#" %>
<%@ Register TagPrefix="rx" Namespace="Rebex.Web" Assembly="Rebex.Web" %>
<html>
<head><title>Rebex ImageGallery example</title></head>
<body>
	<form runat="server">
		<rx:ImageGallery id="Gallery" runat="server" ImageFolder="images" Title="Example gallery"
			Columns="2" AllowPaging="true" PageSize="1" CellPadding="6">
			<ThumbnailTemplate><a href="{img_url_rel}"><img src="{thumb_url_rel}" width="{thumb_width}" height="{thumb_height}"/></a><br/>{img_name} ({img_size_kb} kB)</ThumbnailTemplate>
		</rx:ImageGallery>
	</form>
</body>
</html>
