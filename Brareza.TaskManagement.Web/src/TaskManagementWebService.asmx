<%@ WebService Language="C#" Class="Brareza.TaskManagement.Web.TaskManagementWebService" %>
