<%@ Page Language="C#" Inherits="Brareza.TaskManagement.Web.PreviewItemPickerHelper" %>
