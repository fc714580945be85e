<%@ Application Codebehind="Global.asax.cs" Inherits="LandmarkWeb.MvcApplication" Language="C#" %>
