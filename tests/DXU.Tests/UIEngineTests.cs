/*
 * Tests the UI_Engine configuration model on a version 1 document held in V1Xml, changed through
 * string Replace calls to add parameters, comments or constraints for each case. From the version
 * 2 document V2Xml, only the schema from getDeviceInfo and a rule node are taken. The helpers
 * share the writing path: WrittenValues calls the private CopyValues overload that getValuesXML
 * uses, so each test can compare the exact values XML written back. Row and ConstructBean build
 * table rows from text, Revised lists changed beans, and WithCommaCulture checks that numbers in
 * the file are read with a point whatever the current culture.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using UI_Engine;
using Xunit;

namespace DXU.Tests
{
    /// <summary>The UIEngine configuration model (004): documents of both schema versions, read, changed and written back.</summary>
    public class UIEngineTests
    {
        // Version 1: params named "...Param", a shared enum and a table whose rows are a shared struct.
        const string V1Xml = @"<configuration>
  <deviceInfo><stringInfo id='MODEL' value='VX-1'/><stringInfo id='SERIAL_NUMBER' value='S-1'/></deviceInfo>
  <commons>
    <shared id='colors'><enum label='Red' value='1'/><enum label='Blue' value='2'/></shared>
    <struct id='hostRow'><stringParam id='host' label='Host'/><integerParam id='port' label='Port'/></struct>
  </commons>
  <params>
    <boolParam id='wifi' label='Wi-Fi' value='true'/>
    <stringParam id='name' label='Name'/>
    <integerParam id='volume' label='Volume' min='0' max='10' value='5'/>
    <enumsParam id='color' ref='colors' value='1'/>
    <pwd2Param id='pin' label='PIN'/>
    <uriParam id='server' label='Server'/>
    <arrayParam id='hosts' ref='hostRow'><unique><field ref='host'/></unique><array><item><string ref='host' value='a'/><integer ref='port' value='1'/></item></array></arrayParam>
  </params>
  <values>
    <bool ref='wifi' value='true'/>
    <string ref='name' value='scanner'/>
    <integer ref='volume' value='7'/>
    <enums ref='color' value='2'/>
    <pwd2 ref='pin' value='fHx8ZA=='/>
    <uri ref='server' value='http://127.0.0.1/'/>
    <array ref='hosts'><item><string ref='host' value='b'/><integer ref='port' value='2'/></item></array>
  </values>
</configuration>";

        // Version 2: params named like their values. Only its schema is read here: building a version 2
        // configuration creates its WPF page table, which .NET cannot load without WPF.
        const string V2Xml = @"<configuration>
  <deviceInfo><stringInfo id='MODEL' value='VX-2'/></deviceInfo>
  <params><bool id='wifi' label='Wi-Fi' value='1'/></params>
  <rules><disable dest='server' cond=""[wifi] == 1 &amp;&amp; [volume] &gt; 5 &amp;&amp; [name] == 'scanner'""/></rules>
</configuration>";

        /// <summary>The values section that getValuesXML writes, through the same private step it takes;
        /// given includeBinParams, through that of the overload which can leave out base64 values.</summary>
        static string WrittenValues(Configuration config, bool includeUnmodified, params bool[] includeBinParams)
        {
            // A bare configuration/values pair is the target that CopyValues fills.
            var doc = new XmlDocument();
            XmlNode values = doc.AppendChild(doc.CreateElement("configuration")).AppendChild(doc.CreateElement("values"));
            // The arguments in CopyValues order: source values node, target, the unmodified flag,
            // the optional base64 flag, then the document and configuration. That makes five
            // arguments without the base64 flag and six with it.
            object[] args = new object[] { config.ValueNode, values, includeUnmodified }.Concat(includeBinParams.Cast<object>())
                .Concat(new object[] { doc, config }).ToArray();
            // The overload is chosen by argument count; an exception inside it reaches the caller
            // wrapped in TargetInvocationException.
            typeof(UIEngine).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .Single(m => m.Name == "CopyValues" && m.GetParameters().Length == args.Length).Invoke(null, args);
            return values.OuterXml;
        }

        static ArrayItem Row(Configuration config, string host, string port)
        {
            // Each column is given as text and converted by ConstructBean according to the
            // column's parameter type.
            return new ArrayItem { config.ConstructBean("host", host), config.ConstructBean("port", port) };
        }

        /// <summary>Runs the action under a culture whose decimal separator is a comma.</summary>
        static void WithCommaCulture(Action action)
        {
            // The culture is restored in finally, so a failing assertion does not leave later
            // tests running under de-DE.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes 6,5 for six and a half, so reading "6.5" with the current culture
                // would give a different number.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        static UI_Engine.SchemaV1.RuleDetails V1Rule(string condition)
        {
            // The rule's condition is the root element of the parsed condition XML.
            return new UI_Engine.SchemaV1.RuleDetails { ConditionNode = XmlUtility.StringToXmlDoc(condition).DocumentElement };
        }

        static Bean Union(Param param, object value)
        {
            // The union value is wrapped under variant "v", with no original value set.
            return new ObservableBean<UI_Engine.SchemaV2.UnionObject>(param, new UI_Engine.SchemaV2.UnionObject("v", value), null);
        }

        static string[] Revised(Configuration config)
        {
            // Gives the RefIds of changed beans, in the order of config.Values.
            return config.Values.Values.Where(b => b.IsRevised).Select(b => b.RefId).ToArray();
        }

        [Fact]
        public void V1DocumentIsReadChangedAndWrittenBack()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            Assert.Equal(schema.V1, config.schema.version);
            Assert.Equal(true, config.Values["wifi"].Value);
            Assert.Equal("scanner", config.Values["name"].Value);
            Assert.Equal(7, config.Values["volume"].Value);
            // An enums value is held as a long, so 2L is expected and not the int 2.
            Assert.Equal(2L, config.Values["color"].Value);
            Assert.Equal("1234", config.Values["pin"].Value);
            // Nothing has been changed since loading, so nothing is revised.
            Assert.Empty(Revised(config));

            config.Values["volume"].Value = 9;

            Assert.Equal(new[] { "volume" }, Revised(config));
            // With includeUnmodified false, only the changed volume is written back, as an integer
            // element holding 9.
            Assert.Equal("<values><integer ref=\"volume\" value=\"9\" /></values>", WrittenValues(config, false));
            // With includeUnmodified true, the unchanged pwd2 value is written exactly as it was
            // read from the file.
            Assert.Contains("<pwd2 ref=\"pin\" value=\"fHx8ZA==\" />", WrittenValues(config, true));
        }

        [Fact]
        public void DeviceInfoGivesTheStringInfoAndTheSchemaVersion()
        {
            DxuSchema schemaV1, schemaV2;
            // The returned dictionary holds each stringInfo id plus a "version" entry, and the out
            // argument gives the schema object.
            var infoV1 = UIEngine.getDeviceInfo(V1Xml, out schemaV1);
            var infoV2 = UIEngine.getDeviceInfo(V2Xml, out schemaV2);

            Assert.Equal("VX-1", infoV1["MODEL"]);
            Assert.Equal("S-1", infoV1["SERIAL_NUMBER"]);
            Assert.Equal("V1", infoV1["version"]);
            Assert.Equal(schema.V1, schemaV1.version);
            Assert.Equal("VX-2", infoV2["MODEL"]);
            Assert.Equal("V2", infoV2["version"]);
            Assert.Equal(schema.V2, schemaV2.version);
            // Text that is not XML gives null rather than an exception.
            Assert.Null(UIEngine.getDeviceInfo("not xml", out schemaV1));
        }

        [Fact]
        public void V2RuleConditionIsEvaluatedThroughTheExpressionEvaluator()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);
            XmlDocument doc = XmlUtility.StringToXmlDoc(V2Xml);
            XmlNode ruleNode = XmlUtility.FindNodeByName(doc, "disable");
            // Built as the version 2 reader builds a rule with a condition; the beans are the version 1 ones.
            DxuSchema schemaV2;
            // Only the schema object is needed, and getDeviceInfo provides it without building a
            // version 2 configuration.
            UIEngine.getDeviceInfo(V2Xml, out schemaV2);
            var rule = (UI_Engine.SchemaV2.RuleDetails)schemaV2.GetRuleDetails();
            rule.RuleNode = ruleNode;
            rule.Condition = ruleNode.Attributes["cond"].Value;
            // IndexSources collects the bracketed names in the order they appear in the condition:
            // wifi, volume, name.
            rule.IndexSources();
            Bean[] beans = config.Values.Values.ToArray();

            Assert.Equal(new[] { "wifi", "volume", "name" }, rule.Source);
            // With the loaded values, wifi true must compare equal to 1, volume 7 is over 5 and
            // name is scanner, so all three terms hold.
            Assert.True(rule.Evaluate(beans));
            config.Values["volume"].Value = 3;
            // Volume 3 fails "> 5", so the whole condition is false.
            Assert.False(rule.Evaluate(beans));
            // What the evaluator cannot compute, such as a token no bean replaced, reads as false.
            Assert.False(rule.Evaluate("[nothing] == 1", beans));
            // A quote in a text value stays inside its literal.
            config.Values["name"].Value = "O'Brien";
            // "O'Brien" != 'scanner' is true only if the quote in the value does not end the
            // literal early.
            Assert.True(rule.Evaluate("[name] != 'scanner'", beans));
            // A union holding a row reads as its enum column; a text column beside it is passed over.
            Param mode = XmlUtility.parseXML(V1Xml.Replace("<uriParam", "<unionParam id='mode'/><uriParam")).Params["mode"];
            var row = new ArrayItem { Union(mode, new UI_Engine.SchemaV2.EnumValue("Blue", 2)), Union(mode, "on") };
            // From the row of an enum value (Blue, 2) and the text "on", the enum's numeric value
            // 2 is returned as text.
            Assert.Equal("2", UI_Engine.SchemaV2.RuleDetails.GetBeanValueString(Union(mode, row)));
        }

        [Fact]
        public void V1RuleReadsTheFilesDecimalPointAndRefusesARefWithoutBean()
        {
            Bean[] beans = XmlUtility.parseXML(V1Xml).Values.Values.ToArray();

            // Volume is 7, and the rule holds here only if "6.5" is read with a point even though
            // the current culture's separator is a comma.
            WithCommaCulture(() => Assert.True(V1Rule("<isg ref='volume' value='6.5'/>").Evaluate(beans)));
            // A ref that names no bean throws instead of evaluating to false.
            Assert.Throws<InvalidXmlException>(() => V1Rule("<is ref='nothing' value='1'/>").Evaluate(beans));
        }

        [Fact]
        public void ParamLimitsReadTheFilesDecimalPointAndAFloatSpansTheDecimalRange()
        {
            WithCommaCulture(() =>
            {
                // Volume gets decimal limits, and a floatParam gain is added with no min or max.
                Configuration config = XmlUtility.parseXML(V1Xml.Replace("min='0' max='10'", "min='0.5' max='10.5'")
                    .Replace("<uriParam", "<floatParam id='gain' label='Gain'/><uriParam"));
                Param volume = config.Params["volume"];

                Assert.Equal(0.5m, volume.Min);
                Assert.Equal(10.5m, volume.Max);
                // The version 2 reader, over the same node.
                Assert.Equal(0.5m, new UI_Engine.SchemaV2.Param(volume.ParamNode, config).Min);
                // A float with no limits spans the whole decimal range.
                Assert.Equal(decimal.MinValue, config.Params["gain"].Min);
                Assert.Equal(decimal.MaxValue, config.Params["gain"].Max);
            });
        }

        [Fact]
        public void CommentsInTheDefinitionArePassedOver()
        {
            // Comment nodes are put before the first param, in a shared enumRange and as the
            // struct's first child; the struct columns also get default values.
            Configuration config = XmlUtility.parseXML(V1Xml.Replace("<params>", "<params><!-- device -->")
                .Replace("</commons>", "<shared id='levels'><!-- from 3 --><enumRange value='3'><e label='Low'/><e label='High'/></enumRange></shared></commons>")
                .Replace("<struct id='hostRow'>", "<struct id='hostRow'><!-- columns -->")
                .Replace("label='Host'/>", "label='Host' value='h'/>").Replace("label='Port'/>", "label='Port' value='0'/>"));

            // The lookup still finds color, the param whose ref is colors, with a comment in front
            // of it.
            Assert.Equal("color", config.Search.ParamIdFromRefId("colors"));
            // The range starts at 3 with Low, so High has the value 4.
            Assert.Equal("High", config.Search.DxuEnumFromId("levels").GetValueLabel(4));
            // The version 2 reader, over the same table node, takes a new row's values from the struct.
            var table = new UI_Engine.SchemaV2.Param(config.Params["hosts"].ParamNode, config);
            // A new row's host defaults to the struct's value "h".
            Assert.Equal("h", table.NewSetValues["host"]);
        }

        [Fact]
        public void ParsersFallBackToTheGivenDefault()
        {
            // Each parser returns the given default when the text does not parse, including the
            // empty string.
            Assert.Equal(3, Utility.ParseInt("x", 3));
            Assert.Equal(4, Utility.ParseInt("4", 3));
            Assert.Equal(5L, Utility.ParseLong("x", 5L));
            Assert.Equal(2.5d, Utility.ParseDouble("", 2.5d));
            Assert.Equal(1.5f, Utility.ParseFloat("x", 1.5f));
            Assert.True(Utility.ParseBool("x", true));
        }

        [Fact]
        public void ClonesLeaveTheirSourceUnchanged()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);
            var volume = (Bean)((ICloneable)config.Values["volume"]).Clone();
            volume.Value = 1;
            // The clone is a separate bean, so setting it to 1 leaves the loaded 7.
            Assert.Equal(7, config.Values["volume"].Value);

            var table = (ObservableArray)config.Values["hosts"];
            table.AddItem(Row(config, "c", "3"));
            // The row added through the clone stays out of the original table.
            table.clone().AddItem(Row(config, "d", "4"));
            // The loaded row b plus the added row c; the item a belongs to the param definition,
            // not to the values.
            Assert.Equal(2, ((ArrayElement)table.Value).Count);
        }

        [Fact]
        public void ValuesWithoutANumberOrAnyValueHashAndCompare()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            // A null value with a null original counts as unchanged.
            Assert.False(new ObservableBean<string>(config.Params["name"], null, null).IsRevised);
            // Two GroupedObjects with the same fields are equal and hash alike, so the set keeps
            // one.
            Assert.Single(new HashSet<GroupedObject> { new GroupedObject("mode", "text"), new GroupedObject("mode", "text") });
        }

        [Fact]
        public void ExportPassesOverAValueLeftOutAtLoadAndFailsOnAValueItCannotWrite()
        {
            // The union value names no column of its row, so the reader leaves it out.
            Configuration config = XmlUtility.parseXML(V1Xml.Replace("<uriParam", "<unionParam id='mode'/><uriParam")
                .Replace("<uri ref=", "<union ref='mode' variant='colors'><item><string value='x'/></item></union><uri ref="));

            // The six-argument overload with base64 values left out: the dropped union is passed
            // over and export goes on to the uri.
            Assert.Contains("<uri ref=\"server\"", WrittenValues(config, true, false));
            // A grouped integer whose value is null replaces the union.
            config.Values["mode"] = new ObservableGroupedInteger(config.Params["mode"], new GroupedObject("colors", null));
            // The writer fails on it, and reflection wraps the error as TargetInvocationException.
            Assert.Throws<TargetInvocationException>(() => WrittenValues(config, true));
        }

        [Fact]
        public void BooleanValueIsSetAndReadByKey()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            Assert.True(UIEngine.GetBooleanValueFromKey(config, "wifi"));
            UIEngine.SetBooleanValueFromKey(config, "wifi", false);
            Assert.False(UIEngine.GetBooleanValueFromKey(config, "wifi"));
            // An unknown key reads as false rather than throwing.
            Assert.False(UIEngine.GetBooleanValueFromKey(config, "missing"));
        }

        [Fact]
        public void ErrorStringListsTheDeviceMessages()
        {
            string reply = "<configuration><messages><info value='Applied 3 values'/><error value='Bad PIN'/><warning value='Low battery'/></messages></configuration>";

            // Errors come first, then warnings, then info, each line ending in \n.
            Assert.Equal("Bad PIN\nLow battery\nApplied 3 values\n", UIEngine.GetErrorString(reply));
            // With no messages element the reply gives the fixed "No errors reported." line.
            Assert.Equal("No errors reported.\n", UIEngine.GetErrorString("<configuration><values/></configuration>"));
        }

        [Fact]
        public void ReaderLeavesOutValuesItCannotPlaceAndRefusesAnUnknownRef()
        {
            string withStrays = V1Xml.Replace("</values>", "<string value='no ref'/><integer ref='volume' value='1'/></values>");
            Configuration config = XmlUtility.parseXML(withStrays);
            // The value with no ref is dropped, and the second volume does not override the first,
            // so the seven values stay and volume stays 7.
            Assert.Equal(7, config.Values.Count);
            Assert.Equal(7, config.Values["volume"].Value);

            string unknownRef = V1Xml.Replace("<string ref='name'", "<string ref='nothing'");
            // A ref that names no param throws InvalidXmlException when the document is read.
            Assert.Throws<InvalidXmlException>(() => XmlUtility.parseXML(unknownRef));
        }

        [Fact]
        public void TableRowIsFoundFromItsGridObjectAndKeepsItsUniqueColumn()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);
            var table = (ObservableArray)config.Values["hosts"];
            // The loaded table holds the single row host b, port 2.
            ArrayItem row = ((ArrayElement)table.Value)[0];

            // Rows compare by value, so the freshly loaded table is not revised.
            Assert.False(table.IsRevised);
            // The grid object is an ExpandoObject keyed by column id.
            var shown = (IDictionary<string, object>)row.ToDynamicObject(config);
            Assert.Equal("b", shown["host"]);
            // A copy of row b repeats the unique host column, so it is refused.
            Assert.False(table.AddItem(row.clone()));
            Assert.True(table.AddItem(new ArrayItem { config.ConstructBean("host", "c"), config.ConstructBean("port", "3") }));

            // A row rebuilt from the grid object matches row b by value, so row b is removed.
            table.RemoveItems(new List<ArrayItem> { ArrayItem.fromDynamicObject((ExpandoObject)shown) });

            Assert.True(table.IsRevised);
            // Only the added row c is left, and since the table is revised it is written even with
            // includeUnmodified false.
            Assert.Equal("<values><array ref=\"hosts\"><item><string ref=\"host\" value=\"c\" /><integer ref=\"port\" value=\"3\" /></item></array></values>",
                WrittenValues(config, false));
        }

        [Fact]
        public void TableRowCollidesOnlyWithARowSharingAllItsUniqueColumns()
        {
            // The unique key becomes host and port together.
            Configuration config = XmlUtility.parseXML(V1Xml.Replace("<field ref='host'/>", "<field ref='host'/><field ref='port'/>"));
            var table = (ObservableArray)config.Values["hosts"];

            Assert.True(table.AddItem(Row(config, "a", "1")));
            // b,1 differs from the loaded b,2 in port, so it is accepted.
            Assert.True(table.AddItem(Row(config, "b", "1")));
            // a,1 repeats both unique columns of an added row, so it is refused.
            Assert.False(table.AddItem(Row(config, "a", "1")));
        }

        [Fact]
        public void MendedSlipsKeepUnionsUnrevisedAndWriteTheRightValueNames()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            // A version 2 union value compares by variant and value, so a loaded one is not revised.
            var union = new UI_Engine.SchemaV2.UnionObject("mode", "on");
            // The same union as both value and original compares equal, so the bean is not
            // revised; the name param only supplies a Param.
            Assert.False(new ObservableBean<UI_Engine.SchemaV2.UnionObject>(config.Params["name"], union, union).IsRevised);
            // A version 1 uri is written under its value name.
            config.Values["server"].Value = "http://127.0.0.1:8080/";
            Assert.Contains("<uri ref=\"server\" value=\"http://127.0.0.1:8080/\" />", WrittenValues(config, false));
            // A new version 1 row takes a bool default of 0 or 1.
            Assert.Equal(true, config.ConstructBean("wifi", "1").Value);
        }
    }
}
