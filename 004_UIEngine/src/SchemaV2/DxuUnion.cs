/*
 * Resolves a union param's variants into lookup tables and turns a variant and value into display
 * text. The constructor looks up each variant ref in the configuration's Ids: an enum variant is
 * linked to the shared enum its ref attribute names, and any other variant becomes a V2 Param
 * built from that node. Both tables are keyed by the variant name from the param's
 * possibleVariants, and GetValue, called from DxuSchema.GetBeanLabel, reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace UI_Engine.SchemaV2
{
    internal class DxuUnion : UI_Engine.DxuUnion
    {
        internal Dictionary<string, DxuEnum> enumVariants = new Dictionary<string, DxuEnum>();
        internal Dictionary<string, UI_Engine.Param> paramVariants = new Dictionary<string, UI_Engine.Param>();

        internal DxuUnion(UI_Engine.Param param, UI_Engine.Configuration config): base(param, config)
        {
            if (param.Type == ParamType.UnionParam)
            {
                Param unionParam = param as Param;
                foreach (string ele in param.VariantRefs)
                {
                    // Each variant ref must be an indexed id.
                    XmlNode subRef = Config.Ids[ele];
                    switch (subRef.Name)
                    {
                        case Enums:
                            DxuEnum shared = Config.Search.DxuEnumFromId(subRef.Attributes["ref"].Value);
                            if (shared == null)
                                throw new InvalidXmlException(string.Format("404: shared enum with DxuId {0} not found. Referenced by unionParam DxuId {1}", ele, this.Id));
                            if (unionParam != null)
                                enumVariants.Add(unionParam.possibleVariants[ele],shared);
                            enumElements.Add(shared);
                            break;
                        default:
                            // The check looks back only at enum variants already recorded, so it
                            // throws when a non-enum variant comes after an enum one.
                            if (enumVariants.Count > 0)
                                throw new InvalidXmlException("Enum cannot be combined with other params in Union Param");
                            UI_Engine.Param def = new Param(subRef, config);
                            if (def == null)
                                throw new InvalidXmlException(string.Format("404: shared enum with DxuId {0} not found. Referenced by unionParam DxuId {1}", ele, this.Id));
                            if (unionParam != null)
                                paramVariants.Add(unionParam.possibleVariants[ele],def);
                            paramElements.Add(def);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Enum variants give the element label with the enum's label in parentheses: for an enum
        /// labelled Mode that maps 2 to Fast, a value of 2 or "2" gives Fast (Mode), since
        /// Convert.ToInt64 also parses strings. No match, an unknown variant or a null enum value
        /// gives null; param variants return that param's own Value whatever value is passed.
        /// </summary>
        internal string GetValue(string variant, object value)
        {
            if (enumVariants.ContainsKey(variant) && value != null)
            {
                DxuEnum entry = enumVariants[variant];
                DxuEnumElement label = entry.Get.Where(x => x.Value == Convert.ToInt64(value)).SingleOrDefault();
                if (label != null)
                {
                    return string.Format("{0} ({1})", label.Label, entry.Label);
                }
            }
            else if (paramVariants.ContainsKey(variant))
            {
                return paramVariants[variant].Value;
            }
            return null;
        }
    }
}
