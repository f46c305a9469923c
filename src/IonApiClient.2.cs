using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;

namespace IonApi
{
    public partial class IonApiClient : INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region IonApi.Program Methods

        #region configuration.ion
        /// <summary>
        /// Gets a list of the CALLABEX device parameters
        /// </summary>
        /// <param name="paramFilter">
        /// <para>
        /// Filter string for the command to narrow the parameter list result
        /// </para>
        /// <example>For getting the parameters starting with "ntp"
        /// <code>paramFilter = "ntp*"</code>
        /// </example>
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// On successful completion of the call the properties of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/> class object will be updated
        /// according to the existing properties values on the CALLABEX device.
        /// The modified property values will only be changed by calling the SetParams() method. The other way to reset the client 
        /// class object property values is by calling ReloadParams() method. This resets all properties to their values on the CALLABEX device.
        /// </para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'
        /// <code>
        /// class Class1
        /// {
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///         IonApiClient client = new IonApiClient();
        ///     
        ///         // Set the CALLABEX device tcpip settings
        ///         client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         client.DevicePort = 80;
        ///         client.Username = "admin";
        ///         client.Password = "admin";
        ///     
        ///         // Get the parameteres
        ///         // Adding each ntp parameter attribute to the <see cref="System.Collections.Generic.Dictionary{TKey, TValue}"/>
        ///         client.ParamList("ntp*");
        ///     
        ///         foreach(IonApiAttribute attr in client.IonAttributes.Values)
        ///         {
        ///             Console.WriteLine(attr.ComponentName + "/" + attr.Name + ": " + attr.Value);
        ///         }
        ///     }
        /// }
        /// </code>
        /// </example>
        public IonApiCallStatus ParamList(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            IonApiResultArgs args = null;
            // The filter is appended as given. Example: "ntp*" builds
            // "...?sel=paramlist&params=ntp*&unused=<ticks>".
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Select, "paramlist", "&params=" + paramFilter);

            var callStatus = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out args);
            if (callStatus == IonApiCallStatus.Completed)
            {
                // On the synchronous path Completed means HTTP 200 only, and the ionrsp stat
                // attribute is not checked. Exceptions thrown by ParseParamListResult reach the
                // caller of ParamList.
                ParseParamListResult(args.XmlPayload);
            }
            return callStatus;
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event ParamListResultDelegate ParamListAsyncComplete;

        /// <summary>
        /// Gets a list of the CALLABEX device parameters in asynchronous mode.
        /// </summary>
        /// <param name="paramFilter">
        /// <para>
        /// Filter string for the command to narrow the parameter list result
        /// </para>
        /// <example>For getting the parameters starting with "ntp"
        /// <code>paramFilter = "ntp*"</code>
        /// </example>
        /// </param>
        /// <param name="timeout">
        /// <para>The timeout of the request in MilliSeconds.</para>
        /// </param>
        /// <remarks>
        /// <para>
        /// <para>On successful completion of the call the properties of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/> class object will be updated
        /// according to the existing properties values on the CALLABEX device.
        /// The modified property values will only be changed by calling the SetParams() method. The other way to reset the client 
        /// class object property values is by calling ReloadParams() method. This resets all properties to their values on the CALLABEX device.</para>
        /// <para>Occurs after the command in asynchronous mode hast been completed without errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'. Hint: The example assumes you the
        /// GUI is a form. This will only be needed for oppening prompt window (MessageBox) where you will be able to see the result
        /// <code>
        /// using System;
        /// using System.Windows.Forms;
        /// using CALLABEX.NetLinx.IonApi
        /// 
        /// public class Form1 : Form
        /// {
        ///     /// <remarks>
        ///     ///     <para>The client object for the NetLinx command.</para/>        
        ///     ///</remarks/>
        ///     IonApiClient client = new IonApiClient();
        /// 
        ///     /// <remarks>
        ///     ///     <para>Declaring an action</para/>
        ///     ///     <para><see cref="IonApiClient.ParamListResultDelegate"/></para/>
        ///     ///</remarks/>
        ///     /// <param name="callStatus">
        ///     ///     <para>
        ///     ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     ///     </para>
        ///     /// </param>
        ///     /// <remarks>
        ///     ///     <para>Occurs after the command in asynchronous mode has been completed 
        ///     ///     without errors or with errors. The code is executed within the thread of the command.
        ///     ///     Using the thread of the command for updating the GUI will lead to exceptions.</para>
        ///     ///</remarks/>
        ///     public void OnParamListAsyncComplete(IonApiClient.IonApiCallStatus callStatus)
        ///     {
        ///         switch (callStatus)
        ///         {
        ///             // The command completed without errors
        ///             case IonApiClient.IonApiCallStatus.Completed :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.ParamListAsyncComplete -= new IonApiClient.ParamListResultDelegate(OnParamListAsyncComplete);
        ///     
        ///                 // Display the output 
        ///                 foreach (IonApiAttribute attr in client.IonAttributes.Values)
        ///                 {
        ///                     MessageBox.Show(attr.ComponentName + "/" + attr.Name + ": " + attr.Value, "IonApi");
        ///                 }
        ///                 break;
        ///             
        ///             // There was an error with the request to the CALLABEX device
        ///             case IonApiClient.IonApiCallStatus.Error :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.ParamListAsyncComplete -= new IonApiClient.ParamListResultDelegate(OnParamListAsyncComplete);
        ///                 
        ///                 MessageBox.Show("An error occured while executing command", "IonApi Error");
        ///                 break;
        ///         }
        ///        
        ///     }
        ///
        ///
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating an instance of the form
        ///         Form1 form1 = new Form1();
        ///         
        ///         // Setting the IonApiClient values.
        ///         form1.client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         form1.client.DevicePort = 80;
        ///         form1.client.Username = "admin";
        ///         form1.client.Password = "admin";
        ///         
        ///         // Register a action on the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.ParamListAsyncComplete"/> event.
        ///         form1.client.ParamListAsyncComplete += new IonApiClient.ParamListResultDelegate(form1.OnParamListAsyncComplete);
        ///         form1.client.ParamListAsync("ntpClient.PrimaryServerAddress");
        ///         
        ///         // Besome Form
        ///         Application.Run(form1);
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="ParamListResultDelegate"/>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/>        
        public void ParamListAsync(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Select, "paramlist", "&params=" + paramFilter);
            // ParamListResult updates the attribute dictionary and raises ParamListAsyncComplete
            // on the completion thread, not the caller's.
            SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, new IonApiResultDelegate(this.ParamListResult));
        }

        /// <summary>
        /// Completion handler for ParamListAsync. It parses the answer on success, then raises
        /// ParamListAsyncComplete.
        /// </summary>
        private void ParamListResult(IonApiCallStatus callStatus, IonApiResultArgs args)
        {
            // On the asynchronous path args is never null when the status is Completed, and a
            // non-"ok" stat in the XML has already been turned into Error.
            if (callStatus == IonApiCallStatus.Completed)
            {
                if (args != null)
                {
                    ParseParamListResult(args.XmlPayload);
                }
            }
            // The event is raised for every status, including Error and Cancelled, after any
            // parsing.
            if (ParamListAsyncComplete != null)
            {
                try
                {
                    ParamListAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    // The asynchronous send wraps this IonApiException once more, so a
                    // subscriber's exception surfaces wrapped twice.
                    throw new IonApiException("Client delegate caused an exception while processing ParamList results.", e);
                }
            }
        }

        /// <summary>
        /// Loads the paramlist answer into m_IonAttributes. One query handles attributes of
        /// top-level components and a second handles attributes of components nested one level
        /// deep.
        /// </summary>
        private void ParseParamListResult(string payload)
        {
            // Expected shape: a component, an intermediate element such as attributes, then the
            // attribute. Example: <component name="ntpClient"><attributes><attribute
            // name="PrimaryServerAddress"> gives ComponentName "ntpClient" and Name
            // "ntpClient.PrimaryServerAddress".
            XDocument doc = XDocument.Parse(payload);

            //Parse Attributes not part of a subcomponent
            var attributesWithoutSubcomponent =
                from attribute in doc.Descendants("attribute")
                where ((attribute.Parent.Parent.Name == "component") & (attribute.Parent.Parent.Parent.Name != "component"))
                select new IonApiAttribute
                {
                    // Casting an absent XAttribute to string yields null, so the possible values,
                    // separator and unit are null when the device omits them. A missing name
                    // attribute throws instead, because .Value is read directly.
                    ComponentName = attribute.Parent.Parent.Attribute("name").Value,
                    Name = attribute.Parent.Parent.Attribute("name").Value + "." + attribute.Attribute("name").Value,
                    Value = FromXml(attribute.Value),
                    PossibleVals = (string)attribute.Attribute("possiblevalues"),
                    PossibleValSeparator = (string)attribute.Attribute("possiblevalueseparator"),
                    MeasuringUnit = (string)attribute.Attribute("measuringunit"),
                    FromServer = true
                };
            if (attributesWithoutSubcomponent != null)
            {
                foreach (IonApiAttribute attr in attributesWithoutSubcomponent)
                {
                    if (attr != null && attr.Name != null)
                    {
                        // A fresh entry replaces any existing entry with the same name. Unsent
                        // edits (Changed true) and registered attributes of that name are
                        // overwritten, and the new entry starts with Changed false. Entries absent
                        // from the response are kept as they were. ParamListAsync parses on its
                        // worker thread, so the entry is written under the indexer's lock.
                        lock (m_LockObject)
                        {
                            this.m_IonAttributes[attr.Name] = attr;
                        }
                    }
                }
            }

            // Parse attributes with subcomponent
            var attributesWithSubcomponent =
                from attribute in doc.Descendants("attribute")
                where ((attribute.Parent.Parent.Name == "component") & (attribute.Parent.Parent.Parent.Name == "component"))
                select new IonApiAttribute
                {
                    // Example: <component name="a"><component name="b"><attributes><attribute
                    // name="c"> gives ComponentName "a.b" and Name "a.b.c". This is the same shape
                    // that SerializeParamList writes back.
                    ComponentName = attribute.Parent.Parent.Parent.Attribute("name").Value + "." + attribute.Parent.Parent.Attribute("name").Value,
                    Name = attribute.Parent.Parent.Parent.Attribute("name").Value + "." + attribute.Parent.Parent.Attribute("name").Value + "." + attribute.Attribute("name").Value,
                    Value = FromXml(attribute.Value),
                    PossibleVals = (string)attribute.Attribute("possiblevalues"),
                    PossibleValSeparator = (string)attribute.Attribute("possiblevalueseparator"),
                    MeasuringUnit = (string)attribute.Attribute("measuringunit"),
                    FromServer = true
                };
            if (attributesWithSubcomponent != null)
            {
                foreach (IonApiAttribute attr in attributesWithSubcomponent)
                {
                    if (attr != null && attr.Name != null)
                    {
                        lock (m_LockObject)
                        {
                            this.m_IonAttributes[attr.Name] = attr;
                        }
                    }
                }
            }
            this.OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }
        /// <summary>
        /// Sets the CALLABEX device parameters
        /// </summary>
        /// <param name="paramFilter">
        /// <para>
        /// Filter string for the command to narrow the parameter list result
        /// </para>
        /// <example>For setting the parameters starting with "ntp"
        /// <code>paramFilter = "ntp*"</code>
        /// </example>
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The parameter values have to be changed prior in the client <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/> class object.
        /// The parameters will be identified by its name, component and value. The client class object populates
        /// the respective .ion command(response)
        /// </para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'
        /// <code>
        /// class Class1
        /// {
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///         IonApiClient client = new IonApiClient();
        ///     
        ///         // Set the CALLABEX device tcpip settings
        ///         client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         client.DevicePort = 80;
        ///         client.Username = "admin";
        ///         client.Password = "admin";
        ///     
        ///         // Setting a new value
        ///         client.IonAttribute["ntpClient.PrimaryServerAddress"] = "NTP Server IP Adress";
        ///     
        ///         // Set the parameteres
        ///         client.SetParams("ntpClient.PrimaryServerAddress");
        ///     }
        /// }
        /// </code>
        /// </example>
        public IonApiCallStatus SetParams(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Prepare serialized attribute list
            string payload = this.SerializeParamList(paramFilter);
            // "text/xml" makes the send path write the payload as a string through its
            // StreamWriter branch.
            string contentType = "text/xml";

            // Local members
            IonApiResultArgs resultArgs = null;
            // Null args add no query parameters after the command.
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "setparams", null);
            // Changed flags are not cleared after a successful call. The next SetParams therefore
            // sends the same attributes again until ParamList replaces them.
            return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, payload, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event SetParamsResultDelegate SetParamsAsyncComplete;

        /// <summary>
        /// Sets the CALLABEX device parameters in asynchronous mode.
        /// </summary>
        /// <param name="paramFilter">
        /// <para>
        /// Filter string for the command to narrow the parameter list result
        /// </para>
        /// <example>For setting the parameters starting with "ntp"
        /// <code>paramFilter = "ntp*"</code>
        /// </example>
        /// </param>
        /// <param name="timeout">
        /// <para>The timeout of the request in MilliSeconds.</para>
        /// </param>
        /// <remarks>
        /// <para>
        /// The parameter values have to be changed prior in the client <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/> class object.
        /// The parameters will be identified by its name, component and value. The client class object populates
        /// the respective .ion command(response)
        /// </para>
        /// <para>Occurs after the command in asynchronous mode hast been completed without errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'. Hint: The example assumes you the
        /// GUI is a form. This will only be needed for oppening prompt window (MessageBox) where you will be able to see the result
        /// <code>
        /// using System;
        /// using System.Windows.Forms;
        /// using CALLABEX.NetLinx;
        ///
        /// public class Form1 : Form
        /// {
        ///     /// <remarks>
        ///     ///     <para>The client object for the NetLinx command.</para/>        
        ///     ///</remarks/>
        ///     IonApiClient client = new IonApiClient();
        /// 
        ///     /// <remarks>
        ///     ///     <para>Declaring an action</para/>
        ///     ///     <para><see cref="IonApiClient.SetParamsResultDelegate"/></para/>
        ///     ///</remarks/>
        ///     /// <param name="callStatus">
        ///     ///     <para>
        ///     ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     ///     </para>
        ///     /// </param>
        ///     /// <remarks>
        ///     ///     <para>Occurs after the command in asynchronous mode has been completed 
        ///     ///     without errors or with errors. The code is executed within the thread of the command.
        ///     ///     Using the thread of the command for updating the GUI will lead to exceptions.</para>
        ///     ///</remarks/>
        ///     public void OnSetParamsAsyncComplete(IonApiClient.IonApiCallStatus callStatus)
        ///     {
        ///         switch (callStatus)
        ///         {
        ///             // The command completed without errors
        ///             case IonApiClient.IonApiCallStatus.Completed :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.SetParamsAsyncComplete -= new IonApiClient.SetParamsResultDelegate(OnSetParamsAsyncComplete);
        ///         
        ///                 MessageBox.Show("NTP Server successfully set", "IonApi");
        ///                 break;
        ///             
        ///             // There was an error with the request to the CALLABEX device
        ///             case IonApiClient.IonApiCallStatus.Error :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.SetParamsAsyncComplete -= new IonApiClient.SetParamsResultDelegate(OnSetParamsAsyncComplete);
        ///                 
        ///                 MessageBox.Show("An error occured while executing command", "IonApi Error");
        ///                 break;
        ///         }
        ///        
        ///     }
        /// 
        /// 
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating an instance of the form
        ///         Form1 form1 = new Form1();
        ///         
        ///         // Setting the IonApiClient values.
        ///         form1.client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         form1.client.DevicePort = 80;
        ///         form1.client.Username = "admin";
        ///         form1.client.Password = "admin";
        ///         
        ///         // Register a action on the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.ParamListAsyncComplete"/> event.
        ///         form1.client.ParamListAsyncComplete += new IonApiClient.ParamListResultDelegate(form1.OnParamListAsyncComplete);
        ///         form1.client.ParamListAsync("ntpClient.PrimaryServerAddress");
        ///         
        ///         // Besome Form
        ///         Application.Run(form1);
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="ParamListResultDelegate"/>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/>        
        public void SetParamsAsync(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Prepare serialized attribute list
            string payload = SerializeParamList(paramFilter);
            string contentType = "text/xml";

            // Local members
            Uri uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "setparams", null);
            // SetParamsResult only forwards the status.
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, payload, true, timeout, new IonApiResultDelegate(SetParamsResult));
        }

        private void SetParamsResult(IonApiCallStatus callStatus, IonApiResultArgs args)
        {
            // Only the status is passed on; the response body is dropped.
            if (SetParamsAsyncComplete != null)
            {
                try
                {
                    SetParamsAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing SetParams results.", e);
                }
            }
        }

        /// <summary>
        /// Serializes the parameter list for SetParams method.
        /// The serialized list is send within the request paylaod
        /// </summary>
        /// <param name="paramFilter">Filter for narrowing the parametr list</param>
        /// <returns>Parameter list payload for the setparam request</returns>
        private string SerializeParamList(string paramFilter)
        {
            // The declaration says UTF-8, which matches the default encoding of the StreamWriter
            // in the send path. Example for one changed attribute ntpClient.PrimaryServerAddress =
            // x: <configuration.ion><setparams><component name="ntpClient"><attributes><attribute
            // name="PrimaryServerAddress">x</attribute></attributes></component></setparams></configuration.ion>.
            // With no matching attribute, only the empty setparams wrapper is sent.
            StringBuilder s = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<configuration.ion><setparams>");

            // The lock is held for the whole build, so values and Changed flags cannot change
            // through the indexer part way through. paramFilter must not be null; pass "" to send
            // every changed attribute.
            lock (m_LockObject)
            {
                // Remove the wildcards and split the paramfilter if the paramFilter contains multiple values
                paramFilter = paramFilter.Replace("*", "");
                // Wildcards are removed and commas separate prefixes. Example: "ntp*,audio*"
                // becomes the prefixes "ntp" and "audio". "" becomes one empty filter that matches
                // everything.
                string[] filterArray = paramFilter.Split(',');

                // Each filter builds its own component groups, so an attribute matched by two
                // prefixes appears twice in the payload.
                for (int i = 0; i < filterArray.Length; i++)
                {
                    string filter = filterArray[i];
                    IEnumerable<IonApiAttribute> ionAttributesFiltered = null;

                    // Filtering the list if filter is given
                    if (string.IsNullOrEmpty(filter))
                    {
                        // Ordering by ComponentName keeps each component's attributes together,
                        // and the open and close logic below relies on that. A component's tags
                        // are opened once and closed when the name changes. Only attributes that
                        // were both loaded from the device and changed qualify.
                        ionAttributesFiltered = from q in m_IonAttributes.Values.OrderBy(q => q.ComponentName)
                                                where q.Changed == true && q.FromServer == true
                                                select q;
                    }
                    else
                    {
                        // The prefix is matched against the full name, component included, using a
                        // case-sensitive StartsWith.
                        ionAttributesFiltered = from q in m_IonAttributes.Values.OrderBy(q => q.ComponentName)
                                                where q.Changed == true && q.FromServer == true && q.Name.StartsWith(filter)
                                                select q;
                    }

                    // Populate payload if filtered dictionary has entries
                    if (ionAttributesFiltered.Count() > 0)
                    {
                        string currentComponent = String.Empty;
                        // cArray keeps the segments of the component whose tags are open, so the
                        // closing tags match its depth.
                        string[] cArray = null;

                        // The attribute element's name is the full name minus the component prefix
                        // and its dot. Example: Name "ntpClient.PrimaryServerAddress" with
                        // ComponentName "ntpClient" removes 9 + 1 = 10 characters, leaving
                        // "PrimaryServerAddress". The value is escaped with ToXml.
                        foreach (IonApiAttribute attr in ionAttributesFiltered)
                        {
                            // Check for changed component name
                            if (currentComponent != attr.ComponentName)
                            {
                                // Close the component tag
                                if (!String.IsNullOrEmpty(currentComponent))
                                {
                                    // This closes the previous component, so it must run before
                                    // cArray is overwritten below. One segment needs one closing
                                    // component tag; two segments need two.
                                    if (cArray != null && cArray.Length > 1)
                                    {
                                        s.Append("</attributes></component></component>");
                                    }
                                    else
                                    {
                                        s.Append("</attributes></component>");
                                    }
                                }

                                // Example: "a.b" splits into two segments and opens <component
                                // name="a"><component name="b"><attributes>; "ntpClient" opens a
                                // single component. Only the first two segments are written.
                                cArray = attr.ComponentName.Split('.');
                                if (cArray != null && cArray.Length > 1)
                                {
                                    s.AppendFormat("<component name=\"{0}\"><component name=\"{1}\"><attributes>", cArray[0], cArray[1]);
                                }
                                else
                                {
                                    s.AppendFormat("<component name=\"{0}\"><attributes>", cArray[0]);
                                }

                                // Format the payload for the component
                                currentComponent = attr.ComponentName;
                            }

                            // Format the atrribute(s) of the component
                            s.AppendFormat("<attribute name=\"{0}\">{1}</attribute>", attr.Name.Remove(0, attr.ComponentName.Length + 1), this.ToXml(attr.Value));

                        }

                        // Close the last component tag
                        if (cArray != null && cArray.Length > 1)
                        {
                            // Closes the last component written, using its segment count.
                            s.Append("</attributes></component></component>");
                        }
                        else
                        {
                            s.Append("</attributes></component>");
                        }
                    }
                }
            }

            // Finish the payload
            s.Append("</setparams></configuration.ion>");

            // Return the payload
            return s.ToString();
        }

        /// <summary>
        /// Saves the CALLABEX device parameters.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The method saves all attributes values of the CALLABEX device. These attributes are value which have changed prior
        /// by calling SetParams().
        /// </para>
        /// </remarks>
        public IonApiCallStatus SaveParams(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            IonApiResultArgs resultArgs = null;
            // A POST with no body and no content type; only the command in the query is sent.
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "saveparams", null);
            return SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event SaveParamsResultDelegate SaveParamsAsyncComplete;

        /// <summary>
        /// Saves the CALLABEX device parameters.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// <para>The method saves all attributes values of the CALLABEX device. These attributes are values which have changed prior
        /// by calling SetParams(). The command will be performed in asynchronous mode.
        /// </para>
        /// <para>Occurs after the command in asynchronous mode hast been completed without errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'. Hint: The example assumes you the
        /// GUI is a form. This will only be needed for oppening prompt window (MessageBox) where you will be able to see the result
        /// <code>
        /// using System;
        /// using System.Windows.Forms;
        /// using CALLABEX.NetLinx;
        ///
        /// public class Form1 : Form
        /// {
        ///     /// <remarks>
        ///     ///     <para>The client object for the NetLinx command.</para/>        
        ///     ///</remarks/>
        ///     IonApiClient client = new IonApiClient();
        /// 
        ///     /// <remarks>
        ///     ///     <para>Declaring an action</para/>
        ///     ///     <para><see cref="IonApiClient.SaveParamsResultDelegate"/></para/>
        ///     ///</remarks/>
        ///     /// <param name="callStatus">
        ///     ///     <para>
        ///     ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     ///     </para>
        ///     /// </param>
        ///     /// <remarks>
        ///     ///     <para>Occurs after the command in asynchronous mode has been completed 
        ///     ///     without errors or with errors. The code is executed within the thread of the command.
        ///     ///     Using the thread of the command for updating the GUI will lead to exceptions.</para>
        ///     ///</remarks/>
        ///     public void OnSaveParamsAsyncComplete(IonApiClient.IonApiCallStatus callStatus)
        ///     {
        ///         switch (callStatus)
        ///         {
        ///             // The command completed without errors
        ///             case IonApiClient.IonApiCallStatus.Completed :
        ///                 // Unregister the SaveParamsAsyncComplete event
        ///                 client.SaveParamsAsyncComplete -= new IonApiClient.SaveParamsResultDelegate(OnSaveParamsAsyncComplete);
        ///         
        ///                 MessageBox.Show("NTP Server successfully set", "IonApi");
        ///                 break;
        ///             
        ///             // There was an error with the request to the CALLABEX device
        ///             case IonApiClient.IonApiCallStatus.Error :
        ///                 // Unregister the SaveParamsAsyncComplete event
        ///                 client.SaveParamsAsyncComplete -= new IonApiClient.SaveParamsResultDelegate(OnSaveParamsAsyncComplete);
        ///                 
        ///                 MessageBox.Show("An error occured while executing command", "IonApi Error");
        ///                 break;
        ///         }
        ///        
        ///     }
        /// 
        /// 
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating an instance of the form
        ///         Form1 form1 = new Form1();
        ///         
        ///         // Setting the IonApiClient values.
        ///         form1.client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         form1.client.DevicePort = 80;
        ///         form1.client.Username = "admin";
        ///         form1.client.Password = "admin";
        ///         
        ///         // Register a action on the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.SaveParamsAsyncComplete"/> event.
        ///         form1.client.SaveParamsAsyncComplete += new IonApiClient.SaveParamsResultDelegate(form1.OnSaveParamsAsyncComplete);
        ///         form1.client.SaveParamsAsync();
        ///         
        ///         // Besome Form
        ///         Application.Run(form1);
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="SaveParamsResultDelegate"/>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/>        
        public void SaveParamsAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "saveparams", null);
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, new IonApiResultDelegate(SaveParamsResult));
        }

        private void SaveParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (SaveParamsAsyncComplete != null)
            {
                try
                {
                    SaveParamsAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing SaveParams results.", e);
                }
            }
        }

        /// <summary>
        /// Reloads the CALLABEX device parameters.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The method is reloading all attributes values of the CALLABEX device. These attributes are value which have changed prior
        /// by calling SetParams().
        /// </para>
        /// </remarks>
        public IonApiCallStatus ReloadParams(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            IonApiResultArgs resultArgs = null;
            // Only the device reloads. The local attribute values stay unchanged until ParamList
            // runs again.
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "reloadparams", null);
            return SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event ReloadParamsResultDelegate ReloadParamsAsyncComplete;

        /// <summary>
        /// Reloads the CALLABEX device parameters.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// <para>The method reloads all attributes values of the CALLABEX device. These attributes are values which had been changed prior by calling SetParams(). 
        /// The command will be performed in asynchronous mode.
        /// </para>
        /// <para>Occurs after the command in asynchronous mode hast been completed without errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </para>
        /// </remarks>
        /// <example>The following example gets all of the parameter of an CALLABEX device that start with the token 'ntp'. Hint: The example assumes you the
        /// GUI is a form. This will only be needed for oppening prompt window (MessageBox) where you will be able to see the result
        /// <code>
        /// using System;
        /// using System.Windows.Forms;
        /// using CALLABEX.NetLinx;
        ///
        /// public class Form1 : Form
        /// {
        ///     /// <remarks>
        ///     ///     <para>The client object for the NetLinx command.</para/>        
        ///     ///</remarks/>
        ///     IonApiClient client = new IonApiClient();
        /// 
        ///     /// <remarks>
        ///     ///     <para>Declaring an action</para/>
        ///     ///     <para><see cref="IonApiClient.ReloadParamsResultDelegate"/></para/>
        ///     ///</remarks/>
        ///     /// <param name="callStatus">
        ///     ///     <para>
        ///     ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     ///     </para>
        ///     /// </param>
        ///     /// <remarks>
        ///     ///     <para>Occurs after the command in asynchronous mode has been completed 
        ///     ///     without errors or with errors. The code is executed within the thread of the command.
        ///     ///     Using the thread of the command for updating the GUI will lead to exceptions.</para>
        ///     ///</remarks/>
        ///     public void OnReloadParamsAsyncComplete(IonApiClient.IonApiCallStatus callStatus)
        ///     {
        ///         switch (callStatus)
        ///         {
        ///             // The command completed without errors
        ///             case IonApiClient.IonApiCallStatus.Completed :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.ReloadParamsAsyncComplete -= new IonApiClient.ReloadParamsResultDelegate(OnReloadParamsAsyncComplete);
        ///         
        ///                 MessageBox.Show("NTP Server successfully set", "IonApi");
        ///                 break;
        ///             
        ///             // There was an error with the request to the CALLABEX device
        ///             case IonApiClient.IonApiCallStatus.Error :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.ReloadParamsAsyncComplete -= new IonApiClient.ReloadParamsResultDelegate(OnReloadParamsAsyncComplete);
        ///                 
        ///                 MessageBox.Show("An error occured while executing command", "IonApi Error");
        ///                 break;
        ///         }
        ///        
        ///     }
        /// 
        /// 
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating an instance of the form
        ///         Form1 form1 = new Form1();
        ///         
        ///         // Setting the IonApiClient values.
        ///         form1.client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         form1.client.DevicePort = 80;
        ///         form1.client.Username = "admin";
        ///         form1.client.Password = "admin";
        ///         
        ///         // Register a action on the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.ReloadParamsAsyncComplete"/> event.
        ///         form1.client.ReloadParamsAsyncComplete += new IonApiClient.ReloadParamsResultDelegate(form1.OnReloadParamsAsyncComplete);
        ///         form1.client.ReloadParamsAsync();
        ///         
        ///         // Besome Form
        ///         Application.Run(form1);
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="ReloadParamsResultDelegate"/>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/>
        public void ReloadParamsAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "reloadparams", null);
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, new IonApiResultDelegate(ReloadParamsResult));
        }

        private void ReloadParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (ReloadParamsAsyncComplete != null)
            {
                try
                {
                    ReloadParamsAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing ReloadParams results.", e);
                }
            }
        }

        /// <summary>
        /// Resets the CALLABEX device parameters.
        /// </summary>
        /// <param name="applyToNetwork">
        /// Determines whether or not the reset action should also be applies to the proxi network.
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The method is resetting all or specific attributes values of the CALLABEX device. These attributes are value which have changed prior
        /// by calling SetParams().
        /// </para>
        /// </remarks>
        public IonApiCallStatus ResetParams(bool applyToNetwork, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&applytonetwork=" + applyToNetwork.ToString().ToLower();
            IonApiResultArgs resultArgs = null;
            // args holds "applytonetwork=true" or "=false". bool.ToString yields "True", so the
            // value is lowered first.
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "resetparams", args);
            return this.SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event ResetParamsResultDelegate ResetParamsAsyncComplete;

        /// <summary>
        /// Asynchronous form of ResetParams. The status is reported through
        /// ResetParamsAsyncComplete on the completion thread.
        /// </summary>
        public void ResetParamsAsync(bool applyToNetwork, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&applytonetwork=" + applyToNetwork.ToString().ToLower();
            Uri uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "resetparams", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, new IonApiResultDelegate(ResetParamsResult));
        }

        private void ResetParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (ResetParamsAsyncComplete != null)
            {
                try
                {
                    ResetParamsAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing ResetParams results.", e);
                }
            }
        }

        #endregion configuration.ion

        #region media.ion

        /// <summary>
        /// Get the snapshot of a display output.
        /// </summary>
        /// <param name="output">
        /// The name of the display (DVI-0:0 or VGA-0:0).
        /// </param>
        /// <param name="buffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Requests a snapshot of the selected display.
        /// This method has to be called prior to the <see cref="GetDisplayOutputSnapshot(string, out byte[], int)">GetDisplayOutputSnapshot</see> method.
        /// The method will fails if the connection and/or preview is not selected.
        /// The method will succeed if the display output display is selected.
        /// </para> 
        /// <para>
        /// It is highly recommended to call this method before calling GetDisplayOutputSnapshot method.
        /// </para>
        /// </remarks>
        public IonApiCallStatus GetDisplayOutputSnapshot(string output, out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&output=" + output;
            // output is appended unencoded. Example: "DVI-0:0" sends "&output=DVI-0:0".
            IonApiResultArgs resultArgs = null;
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getdisplayoutputsnapshot", args);
            IonApiCallStatus callStatus = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out resultArgs);
            // buffer is null unless the device answered 200. It is also null when the answer was
            // text/xml, because only non-XML bodies fill DataPayload.
            buffer = resultArgs != null ? resultArgs.DataPayload : null;
            return callStatus;
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <param name="buffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event GetDisplayOutputSnapshotResultDelegate GetDisplayOutputSnapshotAsyncComplete;

        /// <summary>
        /// Get the snapshot of a display output in asynchronous mode.
        /// </summary>
        /// <param name="output">
        /// The name of the display (DVI-0:0 or VGA-0:0).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// Requests a snapshot of the selected display.
        /// This method has to be called prior to the <see cref="GetDisplayOutputSnapshot(string, out byte[], int)">GetDisplayOutputSnapshot</see> method.
        /// The method will fails if the connection and/or preview is not selected.
        /// The method will succeed if the display output display is selected.
        /// </para> 
        /// <para>
        /// It is highly recommended to call this method before calling GetDisplayOutputSnapshot method.
        /// </para>
        /// <para>Occurs after the command in asynchronous mode has been completed without errors or with errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </remarks>
        public void GetDisplayOutputSnapshotAsync(string output, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&output=" + output;
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getdisplayoutputsnapshot", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, new IonApiResultDelegate(GetDisplayOutputSnapshotResult));

        }

        private void GetDisplayOutputSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (GetDisplayOutputSnapshotAsyncComplete != null)
            {
                try
                {
                    // Subscribers get null instead of image bytes whenever resultArgs is null,
                    // which happens on every result other than a 200 answer.
                    GetDisplayOutputSnapshotAsyncComplete.Invoke(callStatus, resultArgs != null ? resultArgs.DataPayload : null);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing GetDisplayOutputSnapshot results.", e);
                }
            }
        }
        /// <summary>
        /// Sets the snapshot of a display output.
        /// </summary>
        /// <param name="output">
        /// The name of the display (DVI-0:0 or VGA-0:0).
        /// </param>
        /// <param name="imgBuffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Sets a snapshot of the selected display.
        /// This method has to be called prior to the <see cref="SetDisplayOutputSnapshot(string, byte[], int)">SetDisplayOutputSnapshot</see> method.
        /// The method will fails if the connection and/or preview is not selected.
        /// The method will succeed if the display output display is selected.
        /// </para> 
        /// <para>
        /// It is highly recommended to call this method before calling GetDisplayOutputSnapshot method.
        /// </para>
        /// </remarks>
        public IonApiCallStatus SetDisplayOutputSnapshot(string output, byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&output=" + output;
            // image/jpeg sends imgBuffer through the byte[] branch of the send path. A null
            // imgBuffer sends no body at all.
            string contentType = "image/jpeg";
            IonApiResultArgs resultArgs = null;
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setdisplayoutputsnapshot", args);
            return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event SetDisplayOutputSnapshotResultDelegate SetDisplayOutputSnapshotAsyncComplete;

        /// <summary>
        /// Sets the snapshot of a display output.
        /// </summary>
        /// <param name="output">
        /// The name of the display (DVI-0:0 or VGA-0:0).
        /// </param>
        /// <param name="imgBuffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Sets a snapshot of the selected display.
        /// This method has to be called prior to the <see cref="SetDisplayOutputSnapshotAsync(string, byte[], int)">SetDisplayOutputSnapshotAsync</see> method.
        /// The method will fails if the connection and/or preview is not selected.
        /// The method will succeed if the display output display is selected.
        /// </para> 
        /// <para>
        /// It is highly recommended to call this method before calling <see cref="SetDisplayOutputSnapshotAsync(string, byte[], int)">SetDisplayOutputSnapshotAsync</see> method.
        /// </para>
        /// <para>
        /// Occurs after the command in asynchronous mode has been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public void SetDisplayOutputSnapshotAsync(string output, byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&output=" + output;
            // As in the synchronous form, imgBuffer is written as raw bytes, and a null imgBuffer
            // sends no body.
            string contentType = "image/jpeg";
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setdisplayoutputsnapshot", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, new IonApiResultDelegate(SetDisplayOutputSnapshotResult));
        }

        private void SetDisplayOutputSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (SetDisplayOutputSnapshotAsyncComplete != null)
            {
                try
                {
                    SetDisplayOutputSnapshotAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing SetDisplayOutputSnapshot results.", e);
                }
            }
        }
        /// <summary>
        /// Get the snapshot of the selected tile.
        /// </summary>
        /// <param name="buffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Requests a snapshot of selected tile window in the UI and stores it in the buffer.
        /// </para> 
        /// </remarks>
        public IonApiCallStatus GetSelectedTileSnapshot(out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "";
            // An empty args string adds no query parameters after the command.
            IonApiResultArgs resultArgs = null;
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getselectedtilesnapshot", args);
            IonApiCallStatus callStatus = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out resultArgs);
            buffer = resultArgs != null ? resultArgs.DataPayload : null;
            return callStatus;
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <param name="buffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </para>
        /// </remarks>
        public event GetSelectedTileSnapshotResultDelegate GetSelectedTileSnapshotAsyncComplete;

        /// <summary>
        /// Get the snapshot of the selected tile in asynchronous mode.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// Requests a snapshot of selected tile window in the UI and stores it in the buffer.
        /// </para> 
        /// <para>Occurs after the command in asynchronous mode hast been completed without errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </remarks>
        public void GetSelectedTileSnapshotAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "";
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getselectedtilesnapshot", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, new IonApiResultDelegate(GetSelectedTileSnapshotResult));
        }

        private void GetSelectedTileSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (GetSelectedTileSnapshotAsyncComplete != null)
            {
                try
                {
                    GetSelectedTileSnapshotAsyncComplete.Invoke(callStatus, resultArgs != null ? resultArgs.DataPayload : null);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing GetSelectedTileSnapshot results.", e);
                }
            }
        }



        /// <summary>
        /// Sets the snapshot of the selected tile.
        /// </summary>
        /// <param name="imgBuffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Sets the snapshot of the selected tile.
        /// </para> 
        /// </remarks>
        public IonApiCallStatus SetSelectedTileSnapshot(byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "";
            string contentType = "image/jpeg";
            IonApiResultArgs resultArgs = null;
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setselectedtilesnapshot", args);
            return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, out resultArgs);
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event SetSelectedTileSnapshotResultDelegate SetSelectedTileSnapshotAsyncComplete;

        /// <summary>
        /// Sets the snapshot of the selected tile in asynchronous mode.
        /// </summary>
        /// <param name="imgBuffer">
        /// The jpeg image (decoded base64).
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// Sets the snapshot of the selected tile.
        /// </para> 
        /// <para>Occurs after the command in asynchronous mode has been completed without errors or with errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.</para>
        /// </remarks>
        public void SetSelectedTileSnapshotAsync(byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "";
            string contentType = "image/jpeg";
            Uri uri = this.BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setselectedtilesnapshot", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, new IonApiResultDelegate(SetSelectedTileSnapshotResult));
        }

        private void SetSelectedTileSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (SetSelectedTileSnapshotAsyncComplete != null)
            {
                try
                {
                    SetSelectedTileSnapshotAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing SetSelectedTileSnapshot results.", e);
                }
            }
        }
        #endregion media.ion

        #region dnetwork.ion

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event CheckInContentResultDelegate CheckInContentAsyncComplete;

        /// <summary>
        /// Uploads the file at filePath as a multipart/form-data part. The result is reported
        /// through CheckInContentAsyncComplete.
        /// </summary>
        public void CheckInFileAsync(string filePath, bool isPublic)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", string.Format("ispublic={0}", isPublic.ToString().ToLower()));
            // isPublic is lowered as in ResetParams, so the query carries "ispublic=true" or
            // "ispublic=false". BuildIonApiRequestUri adds the leading "&". The upload uses a
            // fixed 60000 ms timeout, regardless of this.Timeout.
            this.SendIonApiCommandUploadFile(uri, true, 60000, new List<string> { filePath }, null, new IonApiResultDelegate(this.CheckInContentResult));
        }

        /// <summary>
        /// Posts content as the request body. name and isPublic travel in the query, unencoded.
        /// </summary>
        public void CheckInContentAsync(string name, byte[] content, bool isPublic)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", string.Format("name={0}&ispublic={1}", name, isPublic.ToString().ToLower()));
            // "text/plain" does not contain "text/xml", so the content is written as raw bytes.
            // The timeout is fixed at 5000 ms.
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, "text/plain", content, true, 5000, new IonApiResultDelegate(CheckInContentResult));
        }

        public void CheckInContentAsync(string name, string content, string contentType, bool isPublic)
        {
            // Local members
            Uri uri = this.BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", string.Format("name={0}&ispublic={1}", name, isPublic.ToString().ToLower()));
            // The string content is written only when contentType contains "text/xml"; the send
            // path treats any other type as a byte[] payload. The timeout is fixed at 5000 ms.
            SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, content, true, 5000, new IonApiResultDelegate(CheckInContentResult));
        }

        private void CheckInContentResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (CheckInContentAsyncComplete != null)
            {
                try
                {
                    CheckInContentAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing OemPackageAsync results.", e);
                }
            }
        }

        #endregion dnetwork.ion

        #region system.ion

        /// <summary>
        /// Gets system nformation
        /// </summary>
        /// <param name="filename">
        /// Name of the sysinfo zip file
        /// </param>
        /// <param name="buffer">
        /// <para>
        /// Content of the sysinfo zip file
        /// </para>
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <returns>
        /// One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Gets system information.
        /// </para>
        /// </remarks>
        /// <example>Gets the system information
        /// <code>
        /// class Class1
        /// {
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///         IonApiClient client = new IonApiClient();
        ///     
        ///         // Set the CALLABEX device tcpip settings
        ///         client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         client.DevicePort = 80;
        ///         client.Username = "admin";
        ///         client.Password = "admin";
        ///     
        ///         client.SysInfo(out string filename, out byte[] buffer);
        ///     }
        /// }
        /// </code>
        /// </example>
        public IonApiCallStatus SysInfo(out string filename, out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&source=0:0";
            IonApiResultArgs resultArgs = null;
            // The sysinfo source is fixed to "0:0".
            Uri uri = this.BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "sysinfo", args);
            IonApiCallStatus callStatus = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out resultArgs);
            // filename comes from Content-Disposition and is null when that header is absent.
            // buffer is null for text/xml answers.
            filename = resultArgs != null ? resultArgs.Filename : null;
            buffer = resultArgs != null ? resultArgs.DataPayload : null;
            return callStatus;
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <param name="filename">
        /// Name of the sysinfo zip file
        /// </param>
        /// <param name="buffer">
        /// Content of the sysinfo zip file
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event SysInfoResultDelegate SysInfoAsyncComplete;

        /// <summary>
        /// Gets system nformation in asynchronous mode.
        /// </summary>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// Gets system information.
        /// </para>
        /// </remarks>
        /// <example>The following example gets system information. Hint: The example assumes you the
        /// GUI is a form. This will only be needed for opening prompt window (MessageBox) where you will be able to see the result
        /// <code>
        /// using System;
        /// using System.Collections.Generic;
        /// using System.Linq;
        /// using System.Text;
        /// using System.IO;
        /// using System.Net;
        /// using System.Xml;
        /// using System.Windows.Forms;
        ///
        /// using CALLABEX.NetLinx.IonApi
        ///
        /// public class Form1 : Form
        /// {
        ///     /// <remarks>
        ///     ///     <para>The client object for the NetLinx command.</para/>        
        ///     ///</remarks/>
        ///     static IonApiClient client = new IonApiClient();
        /// 
        ///     /// <remarks>
        ///     ///     <para>Declaring an action</para/>
        ///     ///     <para><see cref="IonApiClient.SysInfoResultDelegate"/></para/>
        ///     ///</remarks/>
        ///     /// <param name="callStatus">
        ///     ///     <para>
        ///     ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     ///     </para>
        ///     /// </param>
        ///     /// <remarks>
        ///     ///     <para>Occurs after the command in asynchronous mode has been completed 
        ///     ///     without errors or with errors. The code is executed within the thread of the command.
        ///     ///     Using the thread of the command for updating the GUI will lead to exceptions.</para>
        ///     ///</remarks/>
        ///     public void OnSysInfoAsyncComplete(IonApiClient.IonApiCallStatus callStatus, string filename,  byte[] buffer)
        ///     {
        ///         switch (callStatus)
        ///         {
        ///             // The command completed without errors
        ///             case IonApiClient.IonApiCallStatus.Completed :
        ///                 // Unregister the SysInfoAsyncComplete event
        ///                 client.SysInfoAsyncComplete -= new IonApiClient.SysInfoResultDelegate(OnSysInfoAsyncComplete);
        ///         
        ///                 // Write the file
        ///                 using(var ms = new MemoryStream(buffer))
        ///                 {
        ///                     using(var fs = new FileStream(filename, FileMode.Create))
        ///                     {
        ///                             ms.WriteTo(fs);
        ///                          } 
        ///                 }
        ///                 break;
        ///             
        ///             // There was an error with the request to the CALLABEX device
        ///             case IonApiClient.IonApiCallStatus.Error :
        ///                 // Unregister the ParamListAsyncComplete event
        ///                 client.SysInfoAsyncComplete -= new IonApiClient.SysInfoResultDelegate(OnSysInfoAsyncComplete);
        ///                 
        ///                 MessageBox.Show("An error occured while executing command", "IonApi Error");
        ///                 break;
        ///         }
        ///         
        ///     }
        ///     
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating an instance of the form
        ///         Form1 form1 = new Form1();
        ///         
        ///         // Setting the IonApiClient values.
        ///         form1.client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         form1.client.DevicePort = 80;
        ///         form1.client.Username = "admin";
        ///         form1.client.Password = "admin";
        ///         
        ///         // Register a action on the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.SysInfoAsyncComplete"/> event.
        ///         form1.client.SysInfoAsyncComplete += new IonApiClient.SysInfoResultDelegate(form1.OnSysInfoAsyncComplete);
        ///         form1.client.SysInfoAsync();
        ///         
        ///           // Besome Form
        ///         Application.Run(form1);
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="SysInfoResultDelegate"/>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/>        
        public void SysInfoAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            string args = "&source=0:0";
            Uri uri = this.BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "sysinfo", args);
            SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, new IonApiResultDelegate(SysInfoResult));
        }

        private void SysInfoResult(IonApiCallStatus callStatus, IonApiResultArgs args)
        {
            // On any status other than Completed, subscribers get an empty filename and a null
            // buffer.
            string filename = string.Empty;
            byte[] buffer = null;

            if (callStatus == IonApiCallStatus.Completed)
            {
                if (args != null)
                {
                    filename = args.Filename;
                    buffer = args.DataPayload;
                }
            }
            if (SysInfoAsyncComplete != null)
            {
                try
                {
                    SysInfoAsyncComplete.Invoke(callStatus, filename, buffer);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing SysInfo results.", e);
                }
            }
        }

        /// <summary>
        /// Gets system events
        /// </summary>
        /// <param name="events">
        /// <para>
        /// Filter filters for the events to hook to
        /// </para>
        /// </param>
        /// <param name="heartbeat">
        /// <para>
        /// Heartbeat cyle in seconds.
        /// </para>
        /// </param>
        /// <param name="timeout">The timeout of the request in MilliSeconds.</param>
        /// <remarks>
        /// <para>
        /// Gets system events.
        /// </para>
        /// </remarks>
        /// <example>Gets the system events
        /// <code>
        /// class Class1
        /// {
        ///     static void Main(string[] args)
        ///     {
        ///         // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///         IonApiClient client = new IonApiClient();
        ///     
        ///         // Set the CALLABEX device tcpip settings
        ///         client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///         client.DevicePort = 80;
        ///         client.Username = "admin";
        ///         client.Password = "admin";
        ///         
        ///         // Add some events to the event list
        ///         List<string> events = new List<string> { "audioMixer.InputSettings" };
        ///         
        ///         // Configure hate beat in seconds
        ///         int heartbeat = 1;
        ///     
        ///         client.Events(events, heartbeat)
        ///     }
        /// }
        /// </code>
        /// </example>
        public void Events(List<string> events, int heartbeat, int timeout = IONAPI_USEDEFAULTTIMEOUT)
        {
            // Local members
            StringBuilder args = new StringBuilder();
            // Subscriptions are numbered from 1. Example: ["audioMixer.InputSettings", "x.y"] with
            // heartbeat 1 gives "&subs_1=audioMixer.InputSettings=on&subs_2=x.y=on&heartbeat=1".
            // An empty list sends only the heartbeat, and a null list throws.
            int i = 1;

            foreach (string ev in events)
            {
                args.Append(string.Format("&subs_{0}={1}=on", i, ev));
                i++;
            }

            // The heartbeat is sent in seconds.
            args.Append(string.Format("&heartbeat={0}", heartbeat));

            Uri uri = this.BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "events", args.ToString());

            if (m_EventMultipartReader == null)
            {
                // The reader takes milliseconds, so a heartbeat of 1 second gives 1000. The reader
                // is created once; later calls reuse it and its heartbeat until CancelEvents
                // clears it.
                m_EventMultipartReader = new IonApiHelperMultipart(heartbeat * 1000);
                // OnEventPart is attached to the reader's event only when the reader is created,
                // so repeated Events calls do not add more handlers.
                m_EventMultipartReader.ReadPartResult += new IonApiMultipartDelegate(OnEventPart);
            }

            // EventsResult raises EventsComplete once the request ends, whether by error, by
            // cancellation or by ReadParts returning.
            this.SendIonApiCommandGetMultipart(uri, null, null, true, timeout, this.EventsResult, m_EventMultipartReader, OnEventPart);
        }

        /// <summary>
        /// Cancels the loop for receiving event messages
        /// </summary>
        public void CancelEvents()
        {
            if (m_EventMultipartReader != null)
            {
                // The reader is cancelled before the reference is dropped, because it is
                // unreachable afterwards. The next Events call then creates a new reader with its
                // own heartbeat.
                m_EventMultipartReader.CancelReadParts();
                m_EventMultipartReader = null;
            }
        }

        /// <summary>
        /// Occurs after the events command in asynchronous mode has been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command has been canceled, by user or by timeout or stopped because of errors. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event EventsResultDelegate EventsComplete;

        /// <summary>
        /// Only the status is forwarded; args is not used.
        /// </summary>
        private void EventsResult(IonApiCallStatus callStatus, IonApiResultArgs args)
        {
            
            if (EventsComplete != null)
            {
                try
                {
                    EventsComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing Events results.", e);
                }
            }
        }

        /// <summary>
        /// Occurs after the events command in asynchronous mode has been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <param name="ev">
        /// Object of the <see cref="CALLABEX.NetLinx.IonApi.IonApiEvent"/> class.
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs when a event of the subscription has been received.
        /// </para>
        /// </remarks>
        public event EventReceivedDelegate EventsReceived;

        /// <summary>
        /// Handles a received part of the event stream.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <param name="bytePart">
        /// The content of the received part.
        /// </param>
        /// <remarks>
        /// <para>
        /// Parses the events of the part and raises the EventsReceived event for each of them. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        private void OnEventPart(IonApiCallStatus callStatus, byte[] bytePart)
        {
            // Only Multipart parts that carry data are parsed. Any other status is forwarded to
            // EventsReceived with a null event.
            if (callStatus == IonApiCallStatus.Multipart && bytePart != null)
            {
                // A part may carry text around the XML document, so the document is cut out from
                // "<?xml" through the end of the first "</ionrsp>".
                string xmlPart = Encoding.UTF8.GetString(bytePart, 0, bytePart.Length);
                int xmlStart = xmlPart.IndexOf("<?xml");
                int xmlEnd = xmlPart.IndexOf("</ionrsp>");
                if (xmlStart != -1 & xmlEnd != -1)
                {
                    // 9 is the length of "</ionrsp>". Example: xmlStart 40 and xmlEnd 200 take
                    // Substring(40, 169), which ends at index 208, the closing '>' of that tag.
                    // Only the first ionrsp document in a part is parsed.
                    XDocument eventDocument = XDocument.Parse(xmlPart.Substring(xmlStart, xmlEnd - xmlStart + 9));

                    var events = from entry in eventDocument.Descendants("event")
                                 select new IonApiEvent
                                 {
                                     // Every event needs a timestamp attribute, which is parsed
                                     // with the invariant culture; DateTime.Parse throws on a
                                     // missing or malformed one. A missing source or type becomes
                                     // null. InnerXml joins the serialized child elements of the
                                     // event.
                                     Timestamp = DateTime.Parse((string)entry.Attribute("timestamp"), System.Globalization.CultureInfo.InvariantCulture),
                                     Source = (string)entry.Attribute("source"),
                                     Type = (string)entry.Attribute("type"),
                                     InnerXml = string.Concat(entry.Elements().ToArray())
                                 };

                    // The query is deferred, so each event is built as the loop reaches it. A bad
                    // timestamp on the third event throws after the first two have already been
                    // delivered.
                    foreach (IonApiEvent ev in events)
                    {
                        if (EventsReceived != null)
                        {
                            try
                            {
                                EventsReceived.Invoke(IonApiCallStatus.Multipart, ev);
                            }
                            catch (Exception e)
                            {
                                throw new IonApiException("Client delegate caused an exception while processing Events results.", e);
                            }
                        }
                    }
                }
                else
                {
                    // A part with no XML document is reported as Error with a null event. The
                    // stream itself is not stopped here.
                    if (EventsReceived != null)
                    {
                        try
                        {
                            EventsReceived.Invoke(IonApiCallStatus.Error, null);
                        }
                        catch (Exception e)
                        {
                            throw new IonApiException("Client delegate caused an exception while processing Events results.", e);
                        }
                    }
                }
                
            }
            else
            {
                if (EventsReceived != null)
                {
                    try
                    {
                        EventsReceived.Invoke(callStatus, null);
                    }
                    catch (Exception e)
                    {
                        throw new IonApiException("Client delegate caused an exception while processing Events results.", e);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs after the command in asynchronous mode hast been completed.
        /// </summary>
        /// <param name="callStatus">
        ///     <para>
        ///          One of the values of the <see cref="IonApiClient.IonApiCallStatus"/> enumeration.
        ///     </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// Occurs after the command in asynchronous mode hast been completed without errors or with erros. The code is executed within the thread of the command.
        /// Using the thread of the command for updating the GUI will lead to exceptions.
        /// </para>
        /// </remarks>
        public event OemPackageResultDelegate OemPackageAsyncComplete;
        
        /// <summary>
        /// When add is true, the file at path is uploaded with hash as its id. When add is false,
        /// path and hash are not used.
        /// </summary>
        public void OemPackageAsync(string path, bool add, long hash)
        {
            // Local members
            Uri uri = null;
            if (add)
            {
                // "command=add" gets its leading "&" from BuildIonApiRequestUri.
                uri = this.BuildIonApiRequestUri("system.ion", IonApiRequestType.Action, "oempackage", "command=add");
                // Add additional headers
                Dictionary<string, string> headers = new Dictionary<string, string>();
                // The hash is sent as a decimal string. Example: 12345 sends the header "x-oem-id:
                // 12345".
                headers["x-oem-id"] = hash.ToString();
                // The upload uses a fixed 60000 ms timeout.
                this.SendIonApiCommandUploadFile(uri, true, 60000, new List<string> { path }, headers, new IonApiResultDelegate(this.OemPackageResult));
            }
            else
            {
                uri = this.BuildIonApiRequestUri("system.ion", IonApiRequestType.Action, "oempackage", "command=remove");
                // Removal posts no body, so "text/xml" is only set as a header. The timeout is
                // fixed at 2000 ms.
                this.SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, "text/xml", null, true, 2000, new IonApiResultDelegate(this.OemPackageResult));
            }

        }

        private void OemPackageResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
        {
            if (OemPackageAsyncComplete != null)
            {
                try
                {
                    OemPackageAsyncComplete.Invoke(callStatus);
                }
                catch (Exception e)
                {
                    throw new IonApiException("Client delegate caused an exception while processing OemPackageAsync results.", e);
                }
            }
        }
        #endregion system.ion 
        #endregion IonApi.Program Methods
    }
}
