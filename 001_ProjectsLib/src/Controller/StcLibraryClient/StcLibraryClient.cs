#pragma warning disable 1591

#nullable enable

#nullable disable

namespace ProjectsLib.Controller.StcLibraryClient
{
    using System = global::System;

    /// <summary>
    /// Client of the project library's server; every path is under {BaseUrl}/api/v1. A failed
    /// request throws HttpRequestException.
    /// </summary>
    public partial class StcLibraryClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public StcLibraryClient(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<int>> FavoriteProjectIdsAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<int>>(System.Net.Http.HttpMethod.Get, "projects/favorites", null);
        }

        public System.Threading.Tasks.Task AddFavoriteProjectAsync(int id)
        {
            return SendAsync<object>(System.Net.Http.HttpMethod.Post, "projects/favorites/" + id, null);
        }

        public System.Threading.Tasks.Task DeleteFavoriteProjectAsync(int id)
        {
            return SendAsync<object>(System.Net.Http.HttpMethod.Delete, "projects/favorites/" + id, null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetMachineAxesAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<string>>(System.Net.Http.HttpMethod.Get, "projects/machine-axes", null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetToolTypesAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<string>>(System.Net.Http.HttpMethod.Get, "projects/tool-types", null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetOperationTypesAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<string>>(System.Net.Http.HttpMethod.Get, "projects/operation-types", null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetTagsAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<string>>(System.Net.Http.HttpMethod.Get, "projects/tags", null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> GetMachineExtendedGroupsAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<string>>(System.Net.Http.HttpMethod.Get, "projects/machine-extended-groups", null);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<int>> GetProjectOwnerCompaniesAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<int>>(System.Net.Http.HttpMethod.Get, "projects/owner-companies", null);
        }

        /// <summary>
        /// A page of the projects that pass the filter (CamProjectFilter.ToString()). Each sort
        /// value is sent as its own sort parameter, e.g. sort=id&amp;sort=desc; none gives the
        /// server's own order.
        /// </summary>
        public System.Threading.Tasks.Task<PageCamProject> AllPaginatedAsync(int? page, int? size, string filter, System.Collections.Generic.IEnumerable<string> sort = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var query = new System.Text.StringBuilder("projects?");
            if (page != null) query.Append("page=").Append(page).Append('&');
            if (size != null) query.Append("size=").Append(size).Append('&');
            if (filter != null) query.Append("filter=").Append(System.Uri.EscapeDataString(filter)).Append('&');
            foreach (string item in sort ?? System.Linq.Enumerable.Empty<string>())
            {
                query.Append("sort=").Append(System.Uri.EscapeDataString(item)).Append('&');
            }
            query.Length--;
            return SendAsync<PageCamProject>(System.Net.Http.HttpMethod.Get, query.ToString(), null, cancellationToken);
        }

        public System.Threading.Tasks.Task<long> AllPaginatedCountAsync(string filter)
        {
            return SendAsync<long>(System.Net.Http.HttpMethod.Get, "projects/count?filter=" + System.Uri.EscapeDataString(filter), null);
        }

        /// <summary>
        /// The size in bytes of the project's file.
        /// </summary>
        public System.Threading.Tasks.Task<long> GetProjectSize(int id)
        {
            return SendAsync<long>(System.Net.Http.HttpMethod.Get, "projects/" + id + "/size", null);
        }

        /// <summary>
        /// Uploads a new project: the multipart parts "file" and "name".
        /// </summary>
        public System.Threading.Tasks.Task<CamProject> AddAsync(FileParameter file, string name)
        {
            var content = Multipart(file);
            content.Add(new System.Net.Http.StringContent(name ?? ""), "name");
            return SendAsync<CamProject>(System.Net.Http.HttpMethod.Post, "projects", content);
        }

        /// <summary>
        /// Replaces the project's file: the multipart part "file".
        /// </summary>
        public System.Threading.Tasks.Task<CamProject> ReuploadFileAsync(int id, FileParameter file)
        {
            return SendAsync<CamProject>(System.Net.Http.HttpMethod.Put, "projects/" + id + "/file", Multipart(file));
        }

        /// <summary>
        /// Saves the project's name, machine, visibility, tutorial, comment, reference flag and tags.
        /// </summary>
        public System.Threading.Tasks.Task<CamProject> EditAsync(int id, CamProject body)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            return SendAsync<CamProject>(System.Net.Http.HttpMethod.Put, "projects/" + id, content);
        }

        /// <summary>
        /// True when the server has deleted the project.
        /// </summary>
        public System.Threading.Tasks.Task<bool> DeleteAsync(int id)
        {
            return SendAsync<bool>(System.Net.Http.HttpMethod.Delete, "projects/" + id, null);
        }

        public System.Threading.Tasks.Task ReindexAsync(int id, string name)
        {
            return SendAsync<object>(System.Net.Http.HttpMethod.Post, "projects/" + id + "/reindex?name=" + System.Uri.EscapeDataString(name ?? ""), null);
        }

        private static System.Net.Http.MultipartFormDataContent Multipart(FileParameter file)
        {
            var fileContent = new System.Net.Http.StreamContent(file.Data);
            fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
            var content = new System.Net.Http.MultipartFormDataContent();
            content.Add(fileContent, "file", System.IO.Path.GetFileName(file.FileName ?? "file"));
            return content;
        }

        private async System.Threading.Tasks.Task<T> SendAsync<T>(System.Net.Http.HttpMethod method, string path, System.Net.Http.HttpContent content, System.Threading.CancellationToken cancellationToken = default)
        {
            using (var request = new System.Net.Http.HttpRequestMessage(method, BaseUrl.TrimEnd('/') + "/api/v1/" + path) { Content = content })
            {
                request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    return json.Length == 0 ? default : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
                }
            }
        }
    }

    public class FileParameter
    {
        public FileParameter(System.IO.Stream data, string fileName)
        {
            Data = data;
            FileName = fileName;
        }

        public System.IO.Stream Data { get; private set; }
        public string FileName { get; private set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class PageCamProject
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("totalPages", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalPages { get; set; }

        [Newtonsoft.Json.JsonProperty("totalElements", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long TotalElements { get; set; }

        [Newtonsoft.Json.JsonProperty("size", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Size { get; set; }

        [Newtonsoft.Json.JsonProperty("content", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CamProject> Content { get; set; }

        [Newtonsoft.Json.JsonProperty("number", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Number { get; set; }

        [Newtonsoft.Json.JsonProperty("sort", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SortObject Sort { get; set; }

        [Newtonsoft.Json.JsonProperty("first", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool First { get; set; }

        [Newtonsoft.Json.JsonProperty("last", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Last { get; set; }

        [Newtonsoft.Json.JsonProperty("numberOfElements", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int NumberOfElements { get; set; }

        [Newtonsoft.Json.JsonProperty("pageable", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PageableObject Pageable { get; set; }

        [Newtonsoft.Json.JsonProperty("empty", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Empty { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class PageableObject
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("offset", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Offset { get; set; }

        [Newtonsoft.Json.JsonProperty("sort", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SortObject Sort { get; set; }

        [Newtonsoft.Json.JsonProperty("pageSize", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int PageSize { get; set; }

        [Newtonsoft.Json.JsonProperty("pageNumber", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int PageNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("unpaged", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Unpaged { get; set; }

        [Newtonsoft.Json.JsonProperty("paged", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Paged { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class CamProject
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("comment", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Include)]
        public string Comment { get; set; }

        [Newtonsoft.Json.JsonProperty("tutorial", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Include)]
        public string Tutorial { get; set; }

        [Newtonsoft.Json.JsonProperty("visibility", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CamProjectVisibility Visibility { get; set; }

        [Newtonsoft.Json.JsonProperty("referenceProject", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ReferenceProject { get; set; }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timestamp", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Timestamp { get; set; }

        [Newtonsoft.Json.JsonProperty("ownerCompanyId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int OwnerCompanyId { get; set; }

        [Newtonsoft.Json.JsonProperty("machine", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Machine Machine { get; set; }

        [Newtonsoft.Json.JsonProperty("operations", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Operation> Operations { get; set; } = new System.Collections.Generic.List<Operation>();

        [Newtonsoft.Json.JsonProperty("tools", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Tool> Tools { get; set; } = new System.Collections.Generic.List<Tool>();

        [Newtonsoft.Json.JsonProperty("tags", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Tag> Tags { get; set; } = new System.Collections.Generic.List<Tag>();

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public enum CamProjectVisibility
    {
        [System.Runtime.Serialization.EnumMember(Value = "PRIVATE")]
        Private = 0,

        [System.Runtime.Serialization.EnumMember(Value = "CUSTOMERS")]
        Customers = 1,

        [System.Runtime.Serialization.EnumMember(Value = "PUBLIC")]
        Public = 2,

        [System.Runtime.Serialization.EnumMember(Value = "PERSONAL")]
        Personal = 3,
    }

    public class Machine
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// The machine type that the machine type filter lists, e.g. "Milling 5D AB".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("extendedGroup", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ExtendedGroup { get; set; }

        [Newtonsoft.Json.JsonProperty("axes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Axes { get; set; } = new System.Collections.Generic.List<string>();

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class Operation
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("type", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class Tool
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("type", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class Tag
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("label", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Label { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class SortObject
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("empty", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Empty { get; set; }

        [Newtonsoft.Json.JsonProperty("sorted", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Sorted { get; set; }

        [Newtonsoft.Json.JsonProperty("unsorted", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Unsorted { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

#pragma warning restore  1591
