using System;
using System.Collections.Generic;

namespace ZALLATRA
{
    /// <summary>
    /// This is used when any Fields or Properties can be masked and logged 
    /// <list type="bullet">
    /// <listheader> Note: </listheader>
    /// <item>Only (String fields or properties) or (Dictionary fields or properties with string values) can be masked</item>
    /// <item>Use <see cref="AliasLog"/> to log the fields with diffrent name i.e its alias</item>
    /// </list>
    ///
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class MaskKeyAttribute : Attribute { 

    }

    /// <summary>
    /// This is used when Fields or Properties needs to be logged with diffrent name i.e with aliases 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class AliasLogAttribute : Attribute
    { /// <param name="alias"> Alias of a Property or Field </param>
      /// <summary>
      /// The alias is stored as given; nothing here checks it for null or empty.
      /// </summary>
      public AliasLogAttribute(string alias) { this.alias = alias; }
        public string alias { get; set; }
    }

    /// <summary>
    /// Class property with this attribute won't be serialised when passing it <br/>
    /// to <see cref="ObjectSerializer"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ObjectSerializerIgnoreAttribute : Attribute { }
}
