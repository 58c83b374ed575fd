<%@ WebHandler Language="C#" Class="RadSilverlightUploadHandler" %>
