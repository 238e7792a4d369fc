<%@ Application Language="C#" Inherits="API.WebApiApplication" %>
