namespace ProjectsLib.Controller.PersonProviderClient {
    using System = global::System;
    
    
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
