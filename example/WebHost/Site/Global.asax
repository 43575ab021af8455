<%-- The example host's part: the application class is WebHost.Global (Global.cs). --%>
<%@ Application Inherits="WebHost.Global" Language="C#" %>
