<%@ Application Codebehind="ecommerce/Global.asax.cs" Inherits="ecommerce.MvcApplication" Language="C#" %>
