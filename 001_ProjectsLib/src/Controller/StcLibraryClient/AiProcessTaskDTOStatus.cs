namespace ProjectsLib.Controller.StcLibraryClient {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum AiProcessTaskDTOStatus {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="WAITING")]
        WAITING = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="IN_PROGRESS")]
        IN_PROGRESS = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="DONE")]
        DONE = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TIMEOUT")]
        TIMEOUT = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ERROR")]
        ERROR = 4,
    }
}
