<%@ Application Codebehind="Global.asax.cs" Inherits="Belverel.Console.Web.Global" Language="C#" %>
