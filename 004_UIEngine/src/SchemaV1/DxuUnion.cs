/*
 * Resolves a union parameter's variant refs, in order, into either a list of enums or a list of
 * params, never both, looking each ref up in the configuration. Non-union params keep the lists as
 * the base constructor left them.
 */
namespace UI_Engine.SchemaV1
{
    internal class DxuUnion : global::UI_Engine.DxuUnion
    {
        internal DxuUnion(global::UI_Engine.Param param, global::UI_Engine.Configuration config): base(param, config)
        {
            if (param.Type == ParamType.UnionParam)
            {
                foreach (var variant in param.VariantRefs)
                {
                    // The indexer throws KeyNotFoundException when a variant ref is not among the
                    // configuration's ids.
                    var elem = Config.Ids[variant];
                    if (elem.Name == "enum" || elem.Name == "shared")
                    {
                        // Example: refs [Colors, Port], where Colors is an enum and Port a param,
                        // add Colors and then throw at Port; the reverse order throws at Colors.
                        if (paramElements.Count > 0) throw new InvalidXmlException("Enum cannot be combined with other params in Union Param");
                        // if union contains enum, then find it
                        var enumFound = Config.Search.DxuEnumFromId(variant);
                        if (enumFound == null)
                        {
                            throw new InvalidXmlException(string.Format("404: shared enum with DxuId {0} not found. Referenced by unionParam DxuId {1}", variant, Id));
                        }
                        enumElements.Add(enumFound);
                    }
                    else
                    {
                        // Mixing is rejected in either order.
                        if (enumElements.Count > 0) throw new InvalidXmlException("Enum cannot be combined with other params in Union Param");
                        var paramFound = Config.Search.ParamFromId(variant);
                        if (paramFound == null)
                        {
                            throw new InvalidXmlException(string.Format("404: shared enum with DxuId {0} not found. Referenced by unionParam DxuId {1}", variant, Id));
                        }
                        paramElements.Add(paramFound);
                    }
                }
            }
        }
    }
}
