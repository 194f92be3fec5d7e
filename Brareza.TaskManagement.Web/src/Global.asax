<%@ Application Inherits="Brareza.TaskManagement.Web.Global" %>
