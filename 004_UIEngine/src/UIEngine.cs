/*
 * Static entry points that turn a configuration XML string into views and back again.
 * getViewsFromXML parses through XmlUtility and builds the views on the dispatcher's thread. The
 * edited beans in config.Values are then compared with the values element (HasChanges), written
 * out as XML (getValuesXML, getCompleteXML), merged with values returned later (updateValuesXML),
 * or stepped through the change history (Undo, Redo). Notes live in config.Notes and are written
 * to the user element. Load errors are shown in a message box, either directly or queued through
 * the dispatcher when one is given.
 */
using DevExpress.Xpf.Core;
using Dxu.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml;

namespace UI_Engine
{

    public static class UIEngine
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UIEngine));
        /// <summary>
        /// Prefix for load error boxes; getViewsFromXML appends the exception message to it.
        /// </summary>
        public static readonly string ErrorMessage = Properties.XmlResources.errMsgDevice;
        /// <summary>
        /// Holds the last map found by the public getDeviceInfo; a failed parse or a missing
        /// deviceInfo element leaves the earlier value in place.
        /// </summary>
        public static Dictionary<string, string> deviceInfo { get; set; }

        /// <summary>
        /// Returns the id and value pairs of the first deviceInfo child under the first top-level
        /// configuration element, and passes back the schema built from that element. Returns null
        /// when there is no configuration element, when it has no children or no deviceInfo child,
        /// or when anything throws. schema stays null unless a configuration element with children
        /// was reached.
        /// </summary>
        public static Dictionary<string, string> getDeviceInfo(string xml, out DxuSchema schema)
        {
            schema = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the input are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                using (StringReader stringReader = new StringReader(xml))
                {
                    xmlDoc.Load(stringReader);


                    if (xmlDoc.HasChildNodes && xmlDoc.ChildNodes != null)
                    {
                        foreach (XmlNode ele in xmlDoc.ChildNodes)
                        {
                            if (ele != null && ele.NodeType == XmlNodeType.Element && string.Equals(ele.Name, "configuration"))
                            {
                                if (ele.HasChildNodes)
                                {
                                    // The schema is built before the deviceInfo search because the
                                    // private overload adds its version to the map.
                                    schema = DxuSchemaFactory.GetInstance(ele);
                                    foreach (XmlNode childELe in ele)
                                    {
                                        if (childELe != null && childELe.NodeType == XmlNodeType.Element && string.Equals(childELe.Name, "deviceInfo"))
                                        {
                                            deviceInfo = getDeviceInfo(childELe, schema);
                                            return deviceInfo;
                                        }
                                    }

                                }
                                // Only the first configuration element is examined; a later one is
                                // never reached.
                                return null;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public static void RefreshLocale()
        {
            I18N.RefreshLocale();
        }

        /// <summary>
        /// Collects the id and value of each stringInfo child where both attributes are non-blank,
        /// then adds a version entry taken from schema.version. A repeated id makes Add throw and
        /// ends the scan early, and an id of "version" makes the final Add throw. Either way the
        /// catch returns the map gathered so far. A node that is not a deviceInfo element gives an
        /// empty map with no version entry.
        /// </summary>
        private static Dictionary<string, string> getDeviceInfo(XmlNode deviceInfoNode, DxuSchema schema)
        {
            Dictionary<string, string> returnMap = new Dictionary<string, string>();
            try
            {
               
                    if (deviceInfoNode != null && deviceInfoNode.NodeType == XmlNodeType.Element && string.Equals(deviceInfoNode.Name, "deviceInfo"))
                    {
                        foreach (XmlNode tempNode in deviceInfoNode)
                        {

                            if (tempNode != null && tempNode.NodeType == XmlNodeType.Element && tempNode.Attributes != null && tempNode.Attributes.Count > 0 && string.Equals(tempNode.Name, "stringInfo"))
                            {
                                XmlAttribute idAttribute = tempNode.Attributes["id"];
                                XmlAttribute valueAttribute = tempNode.Attributes["value"];
                                if (idAttribute != null && valueAttribute != null && !String.IsNullOrWhiteSpace(idAttribute.Value) && !String.IsNullOrWhiteSpace(valueAttribute.Value))
                                    returnMap.Add(idAttribute.Value, valueAttribute.Value);

                            }
                        }
                    returnMap.Add("version", schema.version.ToString());
                }



            }
            catch (Exception ex)
            {
            }
            return returnMap;

        }

        /// <summary>
        /// Parses the XML and builds its views. On any failure it returns null and, when the
        /// exception message is not blank, shows that message after ErrorMessage in a message box.
        /// </summary>
        public static UI.Views getViewsFromXML(string xml, Dispatcher dispatcher)
        {
            string strMsg = null;
            // The lambda reads strMsg when it runs, not when it is created, so the message set in
            // a catch below is the one shown.
            Action action = () =>
            {
                DXMessageBox.Show(ErrorMessage + strMsg, Properties.XmlResources.errLoadConfig);
            };
            try
            {
                Configuration config = XmlUtility.parseXML(xml);
                try
                {
                    // Exceptions of other types from GetViews, and all exceptions from parseXML,
                    // reach the outer catch, which records the message the same way.
                    return GetViews(dispatcher, config);
                }
                catch (InvalidTimeZoneException ex)
                {
                    strMsg = ex.Message;
                }

            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
            }
            if (!String.IsNullOrWhiteSpace(strMsg))
            {
                // Without a dispatcher the box is shown on the calling thread and blocks it; with
                // one, BeginInvoke queues it and this method returns null at once.
                if (dispatcher == null)
                {
                    action();
                }
                else
                {
                    dispatcher.BeginInvoke(action);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the views directly when there is no dispatcher or when already on its thread;
        /// otherwise Invoke runs the build on the dispatcher's thread and blocks until it ends, so
        /// views is set before it is returned.
        /// </summary>
        private static UI.Views GetViews(Dispatcher dispatcher, Configuration config)
        {
            UI.Views views = null;
            if (dispatcher == null || dispatcher.Thread == Thread.CurrentThread)
            {
                return config.schema.GetViews(config);
            }
            dispatcher.Invoke(new Action(() =>
                    {
                        views = config.schema.GetViews(config);
                    }));
            return views;
        }

        /// <summary>
        /// Lists one entry for each revised bean whose ref appears on a child of the values node,
        /// giving its label path and its new and old values. Every child of that node is expected
        /// to be an element carrying a ref attribute. Password beans show a masked old value, and
        /// the wallpaper bean records neither value.
        /// </summary>
        public static ConfigChangeTrace[] getConfigChangeList(UI.Views view)
        {
            List<string> tempList = new List<string>();
            foreach (XmlNode ele in view.config.ValueNode.ChildNodes)
            {
                string refId = ele.Attributes["ref"].Value;
                tempList.Add(refId);
            }
          
            List<ConfigChangeTrace> returnList = new List<ConfigChangeTrace>();
            foreach (var bean in view.config.Values.Values)
            {
                // The ref tests run in order, prefix containment before the wallpaper check, so a
                // ref holding either prefix always takes a prefix branch.
                if (tempList.Contains(bean.RefId) && bean.IsRevised)
                {
                    string uiSearchterm = "com_calnevan_surelock";
                    string secureFileSearchTerm = "com_calnevan_surefox";
                    if (bean.RefId.Contains(uiSearchterm))
                    {
                        // The prefix together with its colon is swapped for a settings label that
                        // starts with a space; a ref holding the prefix without the colon keeps it
                        // unchanged.
                        string settingName = bean.RefId.Replace("com_calnevan_surelock:", " SureLock_Settings:");
                        ConfigChangeTrace configTrace;
                        // For password beans OldValue is a fixed mask rather than OriginalValue.
                        if (bean.ParamType == ParamType.SHA512PasswordParam)
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = settingName + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = "****"
                            };
                        }
                        else
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = settingName + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = bean.OriginalValue.ToString()
                            };
                        }
                        returnList.Add(configTrace);
                    }
                    else if (bean.RefId.Contains(secureFileSearchTerm))
                    {
                        string settingName = bean.RefId.Replace("com_calnevan_surefox:", " SureFox_Settings:");
                        ConfigChangeTrace configTrace;
                        if (bean.ParamType == ParamType.SHA512PasswordParam)
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = settingName + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = "****" // Do not Expose the secret
                            };
                        }
                        else
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = settingName + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = bean.OriginalValue.ToString()
                            };
                        }
                        returnList.Add(configTrace);
                    }
                    else if (bean.RefId.Equals("SYSTEM_WALLPAPER"))
                    {
                        ConfigChangeTrace configTrace = new ConfigChangeTrace()
                        {
                            Name = bean.RefId + " > " + bean.Param.Label,
                            NewValue = "[binary data]", // Don't record entire wallpaper
                            OldValue = "[binary data]"
                        };
                        returnList.Add(configTrace);
                    }
                    else
                    {
                        // Refs that match none of the checks above keep the raw ref in the name.
                        ConfigChangeTrace configTrace;
                        if (bean.ParamType == ParamType.SHA512PasswordParam)
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = bean.RefId + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = "****"
                            };
                        }
                        else
                        {
                            configTrace = new ConfigChangeTrace()
                            {
                                Name = bean.RefId + " > " + bean.Param.Label,
                                NewValue = bean.Value.ToString(),
                                OldValue = bean.OriginalValue.ToString()
                            };
                        }
                        returnList.Add(configTrace);
                    }

                }
            }
            return returnList.ToArray();
        }

        /// <summary>
        /// Builds one NoteList per entry in config.Notes, labelled through I18N with the ref as the
        /// fallback; an exception stops the loop and returns the entries built so far.
        /// </summary>
        public static List<NoteList> getCommentList(UI.Views views)
        {
            List<NoteList> returnList = new List<NoteList>();
            try
            {
                foreach (var tempKeyValue in views.config.Notes)
                {
                    NoteList noteObj = new NoteList();
                    noteObj.id = tempKeyValue.Key;
                    // The key is passed as the default label, and a blank result still falls back
                    // to the key below.
                    string labelValue = views.config.I18N.GetLabel(tempKeyValue.Key, tempKeyValue.Key);
                    if (!String.IsNullOrWhiteSpace(labelValue))
                    {
                        noteObj.Label = labelValue;
                    }
                    else
                    {
                        noteObj.Label = tempKeyValue.Key;
                    }
                    noteObj.Notes = tempKeyValue.Value;
                    returnList.Add(noteObj);
                }
            }
            catch (Exception ex)
            {
                
            }
            return returnList;
        }

        /// <summary>
        /// Replaces the text of an existing note; an id not yet in config.Notes is ignored, so this
        /// never adds a note.
        /// </summary>
        public static void saveNewComment(UI.Views views, NoteList note)
        {
            if(views.config.Notes.ContainsKey(note.id))
            {
                views.config.Notes.Remove(note.id);
                views.config.Notes.Add(note.id, note.Notes);
            }
        }
        /// <summary>
        /// A change is detected by comparing the value the bean writes with the value attribute;
        /// booleans compare case-insensitively.
        /// </summary>
        public static bool HasChanges(UI.Views views)
        {
            try
            {
                // A null views object gives false, and so does an exception while comparing, which
                // is logged.
                if (views != null)
                {
                    // Returns at the first element found to differ, so the remaining elements are
                    // not compared.
                    foreach (XmlNode ele in views.config.ValueNode)
                    {
                        if (ele.NodeType == XmlNodeType.Element && ele.Attributes != null)
                        {
                            XmlAttribute refAttribute = ele.Attributes["ref"];
                            XmlAttribute inValueAttribute = ele.Attributes["value"];
                            if (refAttribute != null && !String.IsNullOrWhiteSpace(refAttribute.Value))
                            {
                                Bean bean;
                                if (views.config.Values.TryGetValue(refAttribute.Value, out bean))
                                {
                                    // The bean is compared in the form it writes, so encoded, numbered
                                    // and 0/1 values match what the document holds.
                                    XmlNode written = bean.ToXmlNode(ele.OwnerDocument, ele.Name, views.config);
                                    if (inValueAttribute != null && written.Attributes["value"] != null)
                                    {
                                        if (string.Compare(written.Attributes["value"].Value, inValueAttribute.Value, bean is ObservableBoolean) != 0)
                                        {
                                            return true;
                                        }
                                    }
                                    else if (bean.IsRevised && !string.Equals(written.OuterXml, ele.OuterXml))
                                    {
                                        // Tables and unions hold their value in child elements, so
                                        // the whole element is compared, once the bean was edited:
                                        // the device's own text may differ in form only.
                                        return true;
                                    }
                                }

                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Makes the values node match the beans' current state, so that HasChanges afterwards
        /// compares against what was saved. Where both the element and the written node have a
        /// value attribute, only that attribute is rewritten. Otherwise the whole element is
        /// swapped for the written node, and an array bean is told its changes are saved.
        /// </summary>
        public static void SetChangesSaved(UI.Views views)
        {
            // A copy of the list, since elements may be replaced on the way.
            foreach (XmlNode ele in views.config.ValueNode.ChildNodes.Cast<XmlNode>().ToList())
            {
                if (ele.NodeType == XmlNodeType.Element && ele.Attributes != null)
                {
                    XmlAttribute refAttribute = ele.Attributes["ref"];
                    XmlAttribute inValueAttribute = ele.Attributes["value"];
                    if (refAttribute != null && !String.IsNullOrWhiteSpace(refAttribute.Value))
                    {
                        Bean bean;
                        if (views.config.Values.TryGetValue(refAttribute.Value, out bean))
                        {
                            XmlNode written = bean.ToXmlNode(ele.OwnerDocument, ele.Name, views.config);
                            if (inValueAttribute != null && written.Attributes["value"] != null)
                            {
                                inValueAttribute.Value = written.Attributes["value"].Value;
                            }
                            else
                            {
                                views.config.ValueNode.ReplaceChild(written, ele);
                                (bean as ObservableArray)?.ChangesSaved();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a configuration document holding one values element. This overload takes its
        /// elements from every bean in config.Values, keeping only revised beans unless
        /// includeUnmodifiedChanges is set. Returns null for null views.
        /// </summary>
        public static string getValuesXML(UI.Views views, bool includeUnmodifiedChanges)
        {
            if (views == null)
            {
                return null;
            }
            System.Xml.XmlDocument outputDoc = new XmlDocument();
            System.Xml.XmlNode newRootNode = outputDoc.CreateNode(XmlNodeType.Element, "configuration", "");
            outputDoc.AppendChild(newRootNode);
            System.Xml.XmlNode newValuesNode = outputDoc.CreateNode(XmlNodeType.Element, "values", "");
            newRootNode.AppendChild(newValuesNode);
            CopyValues(views.config.ValueNode, newValuesNode, includeUnmodifiedChanges, outputDoc, views.config);
            return XmlUtility.DocToXmlString(outputDoc); 
        }

        /// <summary>
        /// Gives output of the same shape, but walks the existing value elements in document order
        /// and keeps their element names. Beans of type Base64Param are left out unless
        /// includeBinParams is set.
        /// </summary>
        public static string getValuesXML(UI.Views views, bool includeUnmodifiedChanges, bool includeBinParams)
        {
            if (views == null)
            {
                return null;
            }
            System.Xml.XmlDocument outputDoc = new XmlDocument();
            System.Xml.XmlNode newRootNode = outputDoc.CreateNode(XmlNodeType.Element, "configuration", "");
            outputDoc.AppendChild(newRootNode);
            System.Xml.XmlNode newValuesNode = outputDoc.CreateNode(XmlNodeType.Element, "values", "");
            newRootNode.AppendChild(newValuesNode);
            CopyValues(views.config.ValueNode, newValuesNode, includeUnmodifiedChanges, includeBinParams, outputDoc, views.config);
            return XmlUtility.DocToXmlString(outputDoc);
        }

        /// <summary>
        /// Replaces the values and messages elements of the full document with those from the
        /// values-only document, importing them at the end of the document element. When the
        /// values-only document has no messages element, an empty one is created so the old
        /// messages are still cleared.
        /// </summary>
        private static string MergeValues(XmlDocument completeDoc, XmlDocument valuesOnlyDoc)
        {
            XmlNode mainNode = XmlUtility.getMainNode(completeDoc);
            XmlNode oldValuesNode = XmlUtility.FindNodeByName(mainNode, "values");
            XmlNode oldMesgNode = XmlUtility.FindNodeByName(mainNode, "messages");
            XmlNode newValuesNode = XmlUtility.FindNodeByName(valuesOnlyDoc, "values");
            XmlNode newMesgNode = XmlUtility.FindNodeByName(valuesOnlyDoc, "messages");
            if (newMesgNode == null)
            {
                newMesgNode = valuesOnlyDoc.CreateNode(XmlNodeType.Element, "messages", "");
            }
            mainNode.RemoveChild(oldValuesNode);
            mainNode.RemoveChild(oldMesgNode);
            XmlNode uplodedValuesNode = completeDoc.ImportNode(newValuesNode, true);
            completeDoc.DocumentElement.AppendChild(uplodedValuesNode);
            XmlNode uploadedMesgNode = completeDoc.ImportNode(newMesgNode, true);
            completeDoc.DocumentElement.AppendChild(uploadedMesgNode);
            return XmlUtility.DocToXmlString(completeDoc);
        }

        public static UI.Views updateValuesXML(UI.Views views, string newXml, Dispatcher dispatcher)
        {
            XmlDocument newXmlDoc = XmlUtility.StringToXmlDoc(newXml);
            // A clone is merged, so the loaded views' original document stays as it was.
            string mergedXml = MergeValues((XmlDocument)views.config.originalDocument.Clone(), newXmlDoc);
            // A parse failure here is outside the try and reaches the caller; only failures while
            // building the views are shown in a message box.
            Configuration config = XmlUtility.parseXML(mergedXml);
            try
            {
                UI.Views localViews = null;
                // Same thread handling as GetViews: the views are built directly on the
                // dispatcher's thread or when there is no dispatcher, and otherwise through a
                // blocking Invoke.
                if (dispatcher == null || dispatcher.Thread == Thread.CurrentThread)
                {
                    return config.schema.GetViews(config);
                }
                dispatcher.Invoke(new Action(() =>
                        {
                            localViews = config.schema.GetViews(config);
                        }));
                return localViews;
            }
            catch (Exception ex)
            {
                // The box is shown directly without a dispatcher and queued with one; either way
                // null is returned.
                if (dispatcher == null)
                {
                    DXMessageBox.Show(UIEngine.ErrorMessage, "Unexpected Error");
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        DXMessageBox.Show(UIEngine.ErrorMessage, "Unexpected Error");
                    }));
                }
            }
            return null;

        }

        /// <summary>
        /// Groups the value attribute of each child of the first top-level messages element by the
        /// child's element name, keeping document order. Children without a value attribute are
        /// skipped, and blank input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string[]> GetMessagesContent(string xml)
        {
            Dictionary<string, string[]> returnValue = new Dictionary<string,string[]>();
            Dictionary<string, List<string>> tempDict = new Dictionary<string,List<string>>();
            if (!String.IsNullOrWhiteSpace(xml))
            {
                XmlDocument xmlDoc = XmlUtility.StringToXmlDoc(xml);
                if (xmlDoc != null && xmlDoc.DocumentElement != null)
                {
                    XmlNode messageNode = GetMessagesNode(xmlDoc.DocumentElement);
                    if (messageNode != null && messageNode.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode message in messageNode.ChildNodes)
                        {
                            if (message.Attributes != null && message.Attributes["value"] != null)
                            {
                                if (tempDict.ContainsKey(message.Name))
                                {
                                    tempDict[message.Name].Add(message.Attributes["value"].Value);
                                }
                                else
                                {
                                    List<string> empList = new List<string>();
                                    empList.Add(message.Attributes["value"].Value);
                                    tempDict.Add(message.Name, empList);
                                }
                            }
                        }
                    }
                }
            }
            // The lists are turned into arrays only after grouping, since repeated names keep
            // appending to the same list.
            foreach (string key in tempDict.Keys)
            {
                returnValue.Add(key, tempDict[key].ToArray());
            }
            return returnValue;
        }

        /// <summary>
        /// Joins error, then warning, then info messages, each followed by a newline; other message
        /// names are ignored. E.g. one error "E1" and one info "I1" give "E1\nI1\n". When none of
        /// the three kinds is present, the fixed no-errors text is returned.
        /// </summary>
        public static string GetErrorString(string xml)
        {
            Dictionary<string, string[]> messages = GetMessagesContent(xml);
            string ret = "";
            string noMessage = "No errors reported.\n";
            bool messageExists = false;
            if (messages.ContainsKey("error"))
            {
                messageExists = true;
                foreach (string s in messages["error"])
                {
                    ret = ret + s + "\n";
                }
            }
            if (messages.ContainsKey("warning"))
            {
                messageExists = true;
                foreach (string s in messages["warning"])
                {
                    ret = ret + s + "\n";
                }
            }
            if (messages.ContainsKey("info"))
            {
                messageExists = true;
                foreach (string s in messages["info"])
                {
                    ret = ret + s + "\n";
                }
            }
            if (messageExists)
            {
                return ret;
            }
            else
            {
                return noMessage;
            }
        }

        /// <summary>
        /// Maps a parameter element name to its value element name; other version 1 names drop
        /// their "Param" ending, and other names pass through unchanged.
        /// </summary>
        private static string ParamNameToValueName(string paramName)
        {
            switch (paramName)
            {
                case DxuSchema.IntegerParam:
                    return DxuSchema.Integer;
                case DxuSchema.BoolParam:
                    return DxuSchema.Bool;
                case DxuSchema.StringParam:
                    return DxuSchema.String;
                case DxuSchema.EnumsParam:
                    return DxuSchema.Enums;
                case DxuSchema.UnicodeParam:
                    return DxuSchema.Unicode;
                case DxuSchema.BinHexParam:
                    return DxuSchema.BinHex;
                case DxuSchema.ArrayParam:
                    return DxuSchema.Array;
                case DxuSchema.Pwd2Param:
                    return DxuSchema.Pwd2;
                case DxuSchema.SHA512PasswordParam:
                    return DxuSchema.SHA512PasswordValue;
                default:
                    // The other version 1 names drop their ending, e.g. uriParam gives uri.
                    return paramName.EndsWith("Param") ? paramName.Substring(0, paramName.Length - 5) : paramName;
            }
        }

        /// <summary>
        /// The computed encoded value is not used; ToXmlNode produces the output. Any exception
        /// reaches the caller, so that no partial result passes for a complete one.
        /// </summary>
        private static void CopyValues(XmlNode oldNode, XmlNode newNode, bool includeUnmodifiedChanges, XmlDocument doc, Configuration config)
        {
            try
            {
                // Elements follow config.Values order, not document order, and each is named by
                // mapping the name of its parameter node.
                foreach (var tempBean in config.Values.Values)
                {
                    string inValueAttribute = tempBean.Value.ToString();
                    if (tempBean.ParamType == ParamType.Pwd2Param)
                    {
                        inValueAttribute = Utils.base64Encode(Utils.EncryptDecrypt(inValueAttribute));
                    }

                    bool isModified = tempBean.IsRevised;
                    // With includeUnmodifiedChanges set every bean is written, which is how
                    // getCompleteXML rebuilds the full values element.
                    if (isModified || includeUnmodifiedChanges)
                    {
                        newNode.AppendChild(tempBean.ToXmlNode(doc, ParamNameToValueName(tempBean.Param.ParamNode.Name), config));
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }



        }
        /// <summary>
        /// Walks each element of the old values node, looks up its bean by ref, and appends the
        /// bean's written node under the same element name when it counts as changed. Refs with no
        /// bean are skipped.
        /// </summary>
        private static void CopyValues(XmlNode oldNode, XmlNode newNode, bool includeUnmodifiedChanges, bool includeBinParams, XmlDocument doc, Configuration config)
        {
            try
            {
                foreach (XmlNode ele in oldNode)
                {
                    if (ele.NodeType == XmlNodeType.Element && ele.Attributes != null)
                    {
                        XmlAttribute refAttribute = ele.Attributes["ref"];
                        XmlAttribute inValueAttribute = ele.Attributes["value"];
                        if (refAttribute != null && !String.IsNullOrWhiteSpace(refAttribute.Value))
                        {
                            Bean bean;
                            config.Values.TryGetValue(refAttribute.Value, out bean);

                            if (bean != null )
                            {
                                // An element without a value attribute keeps its content in child
                                // elements, which only an array bean writes; any other bean type
                                // throws InvalidXmlException, which the catch rethrows.
                                if (inValueAttribute == null)
                                {
                                    ObservableArray tempBean = bean as ObservableArray;
                                    if (tempBean == null)
                                    {
                                        throw new InvalidXmlException(String.Format("Got {0}. Expected: ObservableArray", bean.GetType()));
                                    }
                                    else
                                    {
                                        bool isModified = tempBean.IsRevised;
                                        if (isModified || includeUnmodifiedChanges)
                                        {
                                            newNode.AppendChild(tempBean.ToXmlNode(doc, ele.Name, config));
                                        }
                                    }
                                }
                                else if (includeUnmodifiedChanges || string.Compare(bean.ToString(), inValueAttribute.Value, bean is ObservableBoolean) != 0)
                                {
                                    if(bean.ParamType != ParamType.Base64Param || includeBinParams)
                                    {
                                        newNode.AppendChild(bean.ToXmlNode(doc, ele.Name, config));
                                    }          
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        #region Edit operations

        public static void undoChanges(UI.Views views)
        {
            views.config.ChangesHistory.Reset();
            views.UndoChanges();
        }

        /// <summary>
        /// A positive steps undoes up to that many single changes, stopping early when nothing is
        /// left, while zero or less undoes everything. When a group undo is available, the whole
        /// group is unwound instead and steps is ignored.
        /// </summary>
        public static void Undo(UI.Views views, int steps = 1)
        {

            if (steps > 0)
            {
                if (views.config.ChangesHistory.CanDoGroupUndo)
                {
                    while (views.config.ChangesHistory.CanDoGroupUndo)
                        views.config.ChangesHistory.Undo();
                    return;
                }
                for (int i = 0; i < steps; i++)
                {
                    if (!views.config.ChangesHistory.CanUndo)
                    {
                        break;
                    }
                    else
                    {
                        views.config.ChangesHistory.Undo();
                    }
                }
            }
            else
            {
                while (views.config.ChangesHistory.CanUndo)
                    views.config.ChangesHistory.Undo();
            }
        }

        /// <summary>
        /// Mirrors Undo: a pending group redo is replayed in full whatever steps is, a positive
        /// count redoes up to that many changes, and zero or less redoes all.
        /// </summary>
        public static void Redo(UI.Views views, int steps = 1)
        {
            if (steps > 0)
            {
                if (views.config.ChangesHistory.CanDoGroupRedo)
                {
                    while (views.config.ChangesHistory.CanDoGroupRedo)
                        views.config.ChangesHistory.Redo();
                    return;
                }
                for (int i = 0; i < steps; i++)
                {
                    if (!views.config.ChangesHistory.CanRedo)
                    {
                        break;
                    }
                    else
                    {
                        views.config.ChangesHistory.Redo();
                    }
                }
            }
            else
            {
                while (views.config.ChangesHistory.CanRedo)
                    views.config.ChangesHistory.Redo();
            }
        }

        public static void resetToDefaults(UI.Views views)
        {
            views.ResetValue();
        }
        #endregion

        /// <summary>
        /// Returns a copy of the original document in which each configuration element has its
        /// values rebuilt from all beans and its user notes rewritten from config.Notes. The new
        /// values element is appended after the notes, so it ends up as the last child of
        /// configuration.
        /// </summary>
        public static string getCompleteXML(UI.Views view)
        {
            // Working on a clone keeps the original document intact, so updateValuesXML can still
            // merge against it.
            XmlDocument xmlDoc = XmlUtility.Clone(view.config.originalDocument);
            if (xmlDoc.HasChildNodes && xmlDoc.ChildNodes != null)
            {
                foreach (XmlNode ele in xmlDoc.ChildNodes)
                {
                    if (ele != null && ele.NodeType == XmlNodeType.Element && ele.HasChildNodes && string.Equals(ele.Name, "configuration"))
                    {
                        XmlNode oldValueNode = GetValuesNode(ele);
                        XmlNode newValueNode = xmlDoc.CreateNode(XmlNodeType.Element, "values", string.Empty);
                        // This overload fills the values from every bean in config.Values, with
                        // includeUnmodifiedChanges true so unrevised beans are written too.
                        CopyValues(oldValueNode, newValueNode, true, xmlDoc, view.config);
                        ele.RemoveChild(oldValueNode);
                        PopulateNotes(xmlDoc, ele, view.config.Notes);
                        ele.AppendChild(newValueNode);
                    }
                }
            }

            return XmlUtility.DocToXmlString(xmlDoc);
        }

        /// <summary>
        /// Rewrites the user element so it holds one note element, with ref and comment attributes,
        /// for each entry in notes. An existing user element is emptied first, and a new one is
        /// created when none exists. With null or empty notes the element is left empty.
        /// </summary>
        private static void PopulateNotes(XmlDocument xmlDoument, XmlNode mainNode, Dictionary<string, string> notes)
        {
            XmlNode userNode = GetUserNode(mainNode);
            if (userNode == null)
            {
                userNode = xmlDoument.CreateNode(XmlNodeType.Element, "user", "");
                mainNode.AppendChild(userNode);
            }
            else
            {
                // RemoveAll also strips the user element's own attributes, not just its children.
                userNode.RemoveAll();
            }
            if (notes != null && notes.Count > 0)
            {
                foreach (string refKey in notes.Keys)
                {
                    XmlNode noteNode = xmlDoument.CreateNode(XmlNodeType.Element, "note", string.Empty);
                    XmlAttribute refAttribute = xmlDoument.CreateAttribute("ref");
                    refAttribute.Value = refKey;
                    XmlAttribute commentAttribute = xmlDoument.CreateAttribute("comment");
                    commentAttribute.Value = notes[refKey];
                    noteNode.Attributes.Append(refAttribute);
                    noteNode.Attributes.Append(commentAttribute);
                    userNode.AppendChild(noteNode);
                }
            }
        }

        /// <summary>
        /// Searches only direct children and returns the first match, or null when there is none.
        /// </summary>
        private static XmlNode GetValuesNode(XmlNode mainNode)
        {
            foreach (XmlNode ele in mainNode)
            {
                if (ele != null && ele.NodeType == XmlNodeType.Element && string.Equals(ele.Name, "values"))
                {
                    return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-direct-child search as GetValuesNode, here for the user element.
        /// </summary>
        private static XmlNode GetUserNode(XmlNode mainNode)
        {
            foreach (XmlNode ele in mainNode)
            {
                if (ele != null && ele.NodeType == XmlNodeType.Element && string.Equals(ele.Name, "user"))
                {
                    return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-direct-child search, for the messages element.
        /// </summary>
        private static XmlNode GetMessagesNode(XmlNode mainNode)
        {
            foreach (XmlNode ele in mainNode)
            {
                if (ele != null && ele.NodeType == XmlNodeType.Element && string.Equals(ele.Name, "messages"))
                {
                    return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// A null config, a blank key or a key with no bean leaves everything unchanged.
        /// </summary>
        public static void SetBooleanValueFromKey(Configuration config, string key, bool value)
        {
            if (config != null && !string.IsNullOrWhiteSpace(key) && config.Values.ContainsKey(key))
            {
                config.Values[key].Value = value;
            }
        }

        /// <summary>
        /// Returns false for a null config, a blank key or a key with no bean, as well as for a
        /// value that parses as false.
        /// </summary>
        public static bool GetBooleanValueFromKey(Configuration config, string key)
        {
            bool returnValue = false;
            if (config != null && !string.IsNullOrWhiteSpace(key) && config.Values.ContainsKey(key))
            {
                returnValue = Utility.ParseBool(config.Values[key].Value.ToString());
            }
            return returnValue;
        }

        /// <summary>
        /// Only the presence of the key in config.Values is checked; the bean's value is not read.
        /// </summary>
        public static bool IsAppInstalled(Configuration config, string key)
        {
            bool returnValue = false;
            if (config != null && !string.IsNullOrWhiteSpace(key) && config.Values.ContainsKey(key))
            {
                returnValue = true;
            }
            return returnValue;
        }
    }
}
