using System.Collections.Generic;
using System.Dynamic;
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

        /// <summary>The values section that getValuesXML writes, through the same private step it takes.</summary>
        static string WrittenValues(Configuration config, bool includeUnmodified)
        {
            var doc = new XmlDocument();
            XmlNode values = doc.AppendChild(doc.CreateElement("configuration")).AppendChild(doc.CreateElement("values"));
            typeof(UIEngine).GetMethod("CopyValues", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(XmlNode), typeof(XmlNode), typeof(bool), typeof(XmlDocument), typeof(Configuration) }, null)
                .Invoke(null, new object[] { config.ValueNode, values, includeUnmodified, doc, config });
            return values.OuterXml;
        }

        static string[] Revised(Configuration config)
        {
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
            Assert.Equal(2L, config.Values["color"].Value);
            Assert.Equal("1234", config.Values["pin"].Value);
            Assert.Empty(Revised(config));

            config.Values["volume"].Value = 9;

            Assert.Equal(new[] { "volume" }, Revised(config));
            Assert.Equal("<values><integer ref=\"volume\" value=\"9\" /></values>", WrittenValues(config, false));
            Assert.Contains("<pwd2 ref=\"pin\" value=\"fHx8ZA==\" />", WrittenValues(config, true));
        }

        [Fact]
        public void DeviceInfoGivesTheStringInfoAndTheSchemaVersion()
        {
            DxuSchema schemaV1, schemaV2;
            var infoV1 = UIEngine.getDeviceInfo(V1Xml, out schemaV1);
            var infoV2 = UIEngine.getDeviceInfo(V2Xml, out schemaV2);

            Assert.Equal("VX-1", infoV1["MODEL"]);
            Assert.Equal("S-1", infoV1["SERIAL_NUMBER"]);
            Assert.Equal("V1", infoV1["version"]);
            Assert.Equal(schema.V1, schemaV1.version);
            Assert.Equal("VX-2", infoV2["MODEL"]);
            Assert.Equal("V2", infoV2["version"]);
            Assert.Equal(schema.V2, schemaV2.version);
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
            UIEngine.getDeviceInfo(V2Xml, out schemaV2);
            var rule = (UI_Engine.SchemaV2.RuleDetails)schemaV2.GetRuleDetails();
            rule.RuleNode = ruleNode;
            rule.Condition = ruleNode.Attributes["cond"].Value;
            rule.IndexSources();
            Bean[] beans = config.Values.Values.ToArray();

            Assert.Equal(new[] { "wifi", "volume", "name" }, rule.Source);
            Assert.True(rule.Evaluate(beans));
            config.Values["volume"].Value = 3;
            Assert.False(rule.Evaluate(beans));
            // What the evaluator cannot compute, such as a token no bean replaced, reads as false.
            Assert.False(rule.Evaluate("[nothing] == 1", beans));
        }

        [Fact]
        public void BooleanValueIsSetAndReadByKey()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            Assert.True(UIEngine.GetBooleanValueFromKey(config, "wifi"));
            UIEngine.SetBooleanValueFromKey(config, "wifi", false);
            Assert.False(UIEngine.GetBooleanValueFromKey(config, "wifi"));
            Assert.False(UIEngine.GetBooleanValueFromKey(config, "missing"));
        }

        [Fact]
        public void ErrorStringListsTheDeviceMessages()
        {
            string reply = "<configuration><messages><info value='Applied 3 values'/><error value='Bad PIN'/><warning value='Low battery'/></messages></configuration>";

            Assert.Equal("Bad PIN\nLow battery\nApplied 3 values\n", UIEngine.GetErrorString(reply));
            Assert.Equal("No errors reported.\n", UIEngine.GetErrorString("<configuration><values/></configuration>"));
        }

        [Fact]
        public void ReaderLeavesOutValuesItCannotPlaceAndRefusesAnUnknownRef()
        {
            string withStrays = V1Xml.Replace("</values>", "<string value='no ref'/><integer ref='volume' value='1'/></values>");
            Configuration config = XmlUtility.parseXML(withStrays);
            Assert.Equal(7, config.Values.Count);
            Assert.Equal(7, config.Values["volume"].Value);

            string unknownRef = V1Xml.Replace("<string ref='name'", "<string ref='nothing'");
            Assert.Throws<InvalidXmlException>(() => XmlUtility.parseXML(unknownRef));
        }

        [Fact]
        public void TableRowIsFoundFromItsGridObjectAndKeepsItsUniqueColumn()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);
            var table = (ObservableArray)config.Values["hosts"];
            ArrayItem row = ((ArrayElement)table.Value)[0];

            // Rows compare by value, so the freshly loaded table is not revised.
            Assert.False(table.IsRevised);
            var shown = (IDictionary<string, object>)row.ToDynamicObject(config);
            Assert.Equal("b", shown["host"]);
            Assert.False(table.AddItem(row.clone()));
            Assert.True(table.AddItem(new ArrayItem { config.ConstructBean("host", "c"), config.ConstructBean("port", "3") }));

            table.RemoveItems(new List<ArrayItem> { ArrayItem.fromDynamicObject((ExpandoObject)shown) });

            Assert.True(table.IsRevised);
            Assert.Equal("<values><array ref=\"hosts\"><item><string ref=\"host\" value=\"c\" /><integer ref=\"port\" value=\"3\" /></item></array></values>",
                WrittenValues(config, false));
        }

        [Fact]
        public void MendedSlipsKeepUnionsUnrevisedAndWriteTheRightValueNames()
        {
            Configuration config = XmlUtility.parseXML(V1Xml);

            // A version 2 union value compares by variant and value, so a loaded one is not revised.
            var union = new UI_Engine.SchemaV2.UnionObject("mode", "on");
            Assert.False(new ObservableBean<UI_Engine.SchemaV2.UnionObject>(config.Params["name"], union, union).IsRevised);
            // A version 1 uri is written under its value name.
            config.Values["server"].Value = "http://127.0.0.1:8080/";
            Assert.Contains("<uri ref=\"server\" value=\"http://127.0.0.1:8080/\" />", WrittenValues(config, false));
            // A new version 1 row takes a bool default of 0 or 1.
            Assert.Equal(true, config.ConstructBean("wifi", "1").Value);
        }
    }
}
