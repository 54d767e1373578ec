<%@ Application Codebehind="Global.asax.cs" Inherits="TrackIt.Application.Web.SelfService.WindowsAuth.Global" Language="C#" %>
