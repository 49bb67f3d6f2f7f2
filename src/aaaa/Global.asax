<%@ Application Codebehind="Global.asax.cs" Inherits="aaaa.MvcApplication" Language="C#" %>
