<%@ WebService Language="C#" Class="Brareza.TaskManagement.Web.ClientTask.ClientTaskServersService" %>
