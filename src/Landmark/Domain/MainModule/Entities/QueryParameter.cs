using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A parameter of a report query: its name, type, prompt and default, the value the user gave
    /// (ParamValue), the values an "ALL" choice stands for (AllSelect), the lookup list it picks
    /// from (ComboListValue), and an image passed as base 64 text when IsImage.
    /// </summary>
    public class QueryParameter
    {
        public long Id { get; set; }
        public string Parameter { get; set; }
        public string ParameterType { get; set; }
        public string Prompt { get; set; }
        public string DefaultValue { get; set; }
        public bool? Required { get; set; }
        public string ComboListValue { get; set; }
        public string ParamValue { get; set; }
        public List<string> AllSelect { get; set; }
        public bool IsImage { get; set; }
        public string ImageBase64 { get; set; }
    }
}
