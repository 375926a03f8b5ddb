namespace ProjectsLib.Controller.PersonProviderClient {
    using System = global::System;

    /// <summary>
    /// Client of the person provider, as far as the program asks it: a company's name by its id,
    /// under {BaseUrl}/api/v1.
    /// </summary>
    public partial class PersonProviderClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public PersonProviderClient(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        public async System.Threading.Tasks.Task<CompanyReturnDTO> GetCompanyAsync(int id)
        {
            string json = await _httpClient.GetStringAsync(BaseUrl.TrimEnd('/') + "/api/v1/companies/" + id).ConfigureAwait(false);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CompanyReturnDTO>(json);
        }
    }

    public class CompanyReturnDTO
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum DealerCompanySettingsReturnDTOGracePeriod {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_WEEKS")]
        TWO_WEEKS = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ONE_MONTH")]
        ONE_MONTH = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_MONTHS")]
        TWO_MONTHS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="THREE_MONTHS")]
        THREE_MONTHS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ONE_YEAR")]
        ONE_YEAR = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_YEARS")]
        TWO_YEARS = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="THREE_YEARS")]
        THREE_YEARS = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="FOUR_YEARS")]
        FOUR_YEARS = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="FIVE_YEARS")]
        FIVE_YEARS = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="PERPETUAL")]
        PERPETUAL = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="CUSTOM")]
        CUSTOM = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum DealerCompanySettingsReturnDTORndLicenseDuration {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_WEEKS")]
        TWO_WEEKS = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ONE_MONTH")]
        ONE_MONTH = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_MONTHS")]
        TWO_MONTHS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="THREE_MONTHS")]
        THREE_MONTHS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ONE_YEAR")]
        ONE_YEAR = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TWO_YEARS")]
        TWO_YEARS = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="THREE_YEARS")]
        THREE_YEARS = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="FOUR_YEARS")]
        FOUR_YEARS = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="FIVE_YEARS")]
        FIVE_YEARS = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="PERPETUAL")]
        PERPETUAL = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="CUSTOM")]
        CUSTOM = 10,
    }
}
