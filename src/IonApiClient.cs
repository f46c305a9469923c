using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Net;

using System.ComponentModel;

using System.Diagnostics;
using System.Threading;

using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Linq;



namespace IonApi
{
    /// <summary>
    /// IonApiClient ycontains the commands of the client. 
    /// </summary>
    /// <seealso cref="IIonApiConfiguration"/>
    /// <seealso cref="INotifyPropertyChanged"/>
    /// <seealso cref="INotifyCollectionChanged"/>
    public partial class IonApiClient : IIonApiConfiguration, INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region Members
        /// <summary>
        /// The deafult protocol
        /// </summary>
        private const IonApiProtocol DEFAULT_PROTOCOL = IonApiProtocol.HTTP;

        /// <summary>
        /// The default device address
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPAddress DEFAULT_DEVICEADDRESS = IPAddress.Parse("127.0.0.1");

        /// <summary>
        /// The deafult device port
        /// </summary>
        private const ushort DEFAULT_DEVICEPORT = 80;

        /// <summary>
        /// The default username
        /// </summary>
        private const string DEFAULT_USERNAME = "admin";

        /// <summary>
        /// The default password
        /// </summary>
        private const string DEFAULT_PASSWORD = "admin";

        /// <summary>
        /// The default passpharse
        /// </summary>
        private const string DEFAULT_PASSKEY = null;

        /// <summary>
        /// The default timeout in MiliSeconds
        /// </summary>
        private const int DEFAULT_TIMEOUT = 12000;
        
        /// <summary>
        /// Filsrteam boundry  
        /// </summary>
        private const string FILEBOUNDARY = "fileboundary";

        /// <summary>
        /// Zero timeout which means default timeout.
        /// </summary>
        private const int IONAPI_USEDEFAULTTIMEOUT = 0;

        /// <summary>
        /// Dictionary object holding all IONApi attributes
        /// </summary>
        private Dictionary<string, IonApiAttribute> m_IonAttributes = new Dictionary<string, IonApiAttribute>();

        /// <summary>
        /// LockObject for multipart IonApi Calls
        /// </summary>
        private IonApiHelperMultipart m_EventMultipartReader;

        #endregion Members

        #region Constructors
        /// <summary>
        /// Constructs a new <c>IonApiClient</c> object.
        /// </summary>
        /// <remarks>
        /// Constructs a <c>IonApiClient</c> object with the default values. 
        /// </remarks>
        public IonApiClient()
        {
            // Setting members to default values
            this.Protocol = IonApiProtocol.HTTP;
            // The default address is loopback, and IsClientReady does not reject it.
            this.DeviceAddress = DEFAULT_DEVICEADDRESS;
            this.DevicePort = DEFAULT_DEVICEPORT;
            this.Username = DEFAULT_USERNAME;
            this.Password = DEFAULT_PASSWORD;
            // With a null passphrase the password is sent alone.
            this.Passphrase = DEFAULT_PASSKEY;
            // 12000 ms is used whenever a call passes a timeout of 0.
            this.Timeout = DEFAULT_TIMEOUT;

            this.Init();
        }

        /// <summary>
        /// Constructs a new <c>IonApiClient</c> object.
        /// </summary>
        /// <param name="protocol">The IonApiProtocol to be used.</param>
        /// <param name="deviceAddress">The CALLABEX device IP address.</param>
        /// <param name="devicePort">The CALLABEX device Port.</param>
        /// <param name="username">The CALLABEX username.</param>
        /// <param name="password">The CALLABEX password.</param>
        /// <param name="passphrase">The CALLABEX passphrase.</param>
        /// <param name="timeout">The Timeout in mSeconds after which the request will be aborted.</param>
        /// <remarks>
        /// Constructs a <c>IonApiClient</c> object with the initial
        /// values as specified. 
        /// </remarks>
        public IonApiClient(IonApiProtocol protocol, IPAddress deviceAddress, ushort devicePort,
            string username, string password, string passphrase, int timeout)
        {
            // Setting members to given values
            this.Protocol = protocol;
            // The values are stored without validation; IsClientReady reports whether they are
            // enough for a call.
            this.DeviceAddress = deviceAddress;
            this.DevicePort = devicePort;
            this.Username = username;
            this.Password = password;
            this.Passphrase = passphrase;
            this.Timeout = timeout;

            // Init only touches the process-wide certificate callback, so it does not depend on
            // the values assigned above.
            this.Init();
        }

        /// <summary>
        /// Initializes some members based on the given values
        /// </summary>
        /// <remarks>
        /// Initializes some members based on the given values.
        /// Sets the ServerCertificateValidationCallback of the System.Net. 
        /// </remarks>
        private void Init()
        {
            // ServicePointManager.ServerCertificateValidationCallback is process-wide, so this
            // callback affects every HTTPS connection in the process, not only this client's. It
            // is installed only while no callback is registered. That leaves a callback set by the
            // host application in place, and it stops each new client from adding another handler.
            // The installed handler accepts a certificate only when SslPolicyErrors is None.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                // Overridng ServerCertificateValidationCallback of the System.Net 
                ServicePointManager.ServerCertificateValidationCallback +=
                    new System.Net.Security.RemoteCertificateValidationCallback(
                        (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; }
                    );
            }
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the protocol to be used for the comnnections to the device (does not currently support HTTPS) 
        /// </summary>
        /// <value>The IONApiProtocol to be used (default HTTP)</value>
        /// <remarks>
        /// <para>
        /// Identifies the IONPAI protocl to be used either HTTP or HTTPS.
        /// </para>       
        /// </remarks>
        /// <example>
        /// The following example sets the protocol to HTTPS
        /// <code>
        /// Client.Protocol = IonApiProtocol.HTTPS;
        /// </code>
        /// </example>
        public IonApiProtocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the Calranex BRITETEC
        /// </summary>
        /// <value>Valid IP address</value>
        /// <remarks>
        /// <para>
        /// The IP address of the Calranex BRITETEC solution gateway.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the device IP address to 127.0.0.1:
        /// <code>
        /// Client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        /// </code>
        /// </example>
        public IPAddress DeviceAddress { get; set; }


        /// <summary>
        /// Gets or sets the port address of the Calranex BRITETEC
        /// </summary>
        /// <value>Valid port number (usually default 80 for HTTP, 443 for HTTPS)</value>
        /// <remarks>
        /// <para>
        /// The port address of the Calranex BRITETEC solution gateway.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the device port number to 80:
        /// <code>
        /// Client.DevicePort = 80;
        /// </code>
        /// </example>
        public ushort DevicePort { get; set; }


        /// <summary>
        /// Gets or sets the administration username in Calranex BRITETEC.
        /// </summary>
        /// <value>Valid username</value>
        /// <remarks>
        /// <para>
        /// The username of the device for logging in to the Calranex BRITETEC solution gateway.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the device password to admin:
        /// <code>
        /// Client.Username = "admin";
        /// </code>
        /// </example>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the Calranex BRITETEC administration user's password.
        /// </summary>
        /// <value>Valid password for the username</value>
        /// <remarks>
        /// <para>
        /// The user password for logging in to the Calranex BRITETEC solution gateway.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the device password to admin:
        /// <code>
        /// Client.Password = "admin";
        /// </code>
        /// </example>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the administration passphrase of the Calranex BRITETEC.
        /// </summary>
        /// <value>Valid passphrase mayou be null</value>
        /// <remarks>
        /// <para>
        /// The passphrase in addition to the user password for logging in to the Calranex BRITETEC solution gateway.
        /// If there is no passphrase this value should be set to null.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the device passphrase to be *null*:
        /// <code>
        /// Client.Passphrase = null;
        /// </code>
        /// </example>
        public string Passphrase { get; set; }



        /// <summary>
        /// Gets or sets the MilliSeconds after that the network request will be aborted.
        /// </summary>
        /// <value>Number of MilliSeconds</value>        
        /// <remarks>
        /// <para>
        /// The MilliSeconds after that the netwok stream will be aborted.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets to timeout to 12 seconds:
        /// <code>
        /// Client.Timeout = 12000;
        /// </code>
        /// </example>
        public int Timeout { get; set; }


        /// <summary>
        /// Gets the client ready state
        /// </summary>
        /// <value><see cref="System.Boolean"/> client ready state</value>
        /// <remarks>
        /// <para>
        /// Indicates wether or not all necessary parameters are availble so the client can be used for IONAPI calls.
        /// </para> 
        /// </remarks>
        /// <example>
        /// The following example checks whether or not the client is ready:
        /// <code>
        /// static void Main(string[] args)
        /// {
        ///     IonApiClient client = new IonApiClient();
        ///     client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///     client.DevicePort = 80;
        ///     client.Username = "admin";
        ///     client.Password = "admin";
        ///     
        ///     if (client.IsClientReady)
        ///     {
        ///         Console.WriteLine("Yes, its ready.");
        ///     }
        ///     else
        ///     {
        ///         Console.WriteLine("No, its not ready");
        ///         Console.WriteLine("The following properties need to be set:");
        ///         if(client.DeviceAddress == IPAddress.Any || client.DeviceAddress == IPAddress.None)
        ///         {
        ///             Console.WriteLine("DeviceAddress");
        ///         }
        ///         
        ///         if(client.DevicePort == 0)
        ///         {
        ///             Console.WriteLine("DevicePort");
        ///         }
        ///         
        ///         if(string.IsNullOrWhiteSpace(client.Username))
        ///         {
        ///             Console.WriteLine("Username");
        ///         }
        ///         
        ///         if(string.IsNullOrWhiteSpace(client.Password))
        ///         {
        ///             Console.WriteLine("Password");
        ///         }
        ///      
        ///     }
        /// }
        /// </code>
        /// </example>
        public bool IsClientReady
        {
            get { 
                // The passphrase is not required for readiness. Only the address, a non-zero port,
                // and a non-blank username and password are checked. The address is compared by
                // value, so a parsed 0.0.0.0 is rejected like IPAddress.Any.
                if (this.DeviceAddress == null || IPAddress.Any.Equals(this.DeviceAddress) || IPAddress.None.Equals(this.DeviceAddress) || this.DevicePort == 0 || string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrWhiteSpace(this.Password))
                {
                    return false;
                }

                return true;
            }
        }
        



        /// <summary>
        /// Gets or sets the specified parameter.
        /// </summary>
        /// <value>Value of the attribute</value>
        /// <param name="name">The name of the requested attribute.</param>
        /// <remarks>
        /// <para>
        /// Gets or sets the specified attribute value.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example sets the ntpClient.PrimaryServerAddress attribute to a new value:
        /// <code>
        /// static void Main(string[] args)
        /// {
        ///     // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///     IonApiClient client = new IonApiClient();
        ///     
        ///     // Set the CALLABEX device tcpip settings
        ///     client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///     client.DevicePort = 80;
        ///     client.Username = "admin";
        ///     client.Password = "admin";
        ///     
        ///     // Make sure the new value will be applied to the attribute
        ///     // by setting the ntpClient.PrimaryServerAddress attribute
        ///     client.IonAttributes["ntpClient.PrimaryServerAddress"] = "IP Address of NTP Server";
        ///     
        ///     // Apply the changes as SetParams command.
        ///     client.SetParams();
        /// }
        /// </code>
        /// </example>
        public string this[string name]
        {
            // An unknown name returns null instead of throwing, so null means either "not loaded"
            // or a stored null value.
            get { lock (m_LockObject) { if (this.m_IonAttributes.ContainsKey(name)) { return this.m_IonAttributes[name].Value; } else { return null; } } }
            set
            {
                lock (m_LockObject)
                {
                    // A name that was neither registered nor loaded by ParamList is ignored
                    // without an error, so the assigned value is dropped. Setting Changed marks
                    // the attribute for the next SerializeParamList.
                    if (this.m_IonAttributes.ContainsKey(name))
                    {
                        this.m_IonAttributes[name].Value = value;
                        this.m_IonAttributes[name].Changed = true;
                        // PropertyChanged is raised while m_LockObject is held. A handler may read
                        // the indexer again on the same thread, because Monitor locks are
                        // reentrant. Any other thread that touches the attributes of any client
                        // waits until the handler returns.
                        this.OnPropertyChanged(name);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="System.Collections.Generic.List"/> of the possible attribute values
        /// </summary>
        /// <value><see cref="System.Collections.Generic.List{string}"/> for the possible values of the requested attribute</value>
        /// <param name="name">The name of the requested attribute.</param>
        /// <remarks>
        /// <para>
        /// Gets a list of the possible attribute values
        /// </para>
        /// </remarks>
        /// <seealso cref="this[name]"/>
        /// <seealso cref="RegisterAttribute(name, componentName, value)"/>
        /// <example>
        /// The following example gets the possible values for the osSetup.OsRegionValue attribute:
        /// <code>
        /// static void Main(string[] args)
        /// {
        ///     // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///     IonApiClient client = new IonApiClient();
        ///     
        ///     // Set the CALLABEX device tcpip settings
        ///     client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///     client.DevicePort = 80;
        ///     client.Username = "admin";
        ///     client.Password = "admin";
        ///      
        ///     // Get the list of possible values for the osSetup.OsRegionValue attribute 
        ///     List<string> possibleValuesForOsReginValue = client.AttributePossibleValues("osSetup.OsRegionValue");
        /// }
        /// </code>
        /// </example>
        public List<string> AttributePossibleValues(string name)
        {
            // An unknown name returns null instead of a list; an attribute without possible values,
            // such as a registered one, gives an empty list.
            if (this.m_IonAttributes.ContainsKey(name))
            {
                string s = ",";
                if (!string.IsNullOrEmpty(this.m_IonAttributes[name].PossibleValSeparator))
                {
                    s = this.m_IonAttributes[name].PossibleValSeparator;
                }

                // The separator string is split into single characters, and each character
                // separates values. A comma is used when the attribute gives no separator.
                // Example: PossibleVals "50,60" with no separator gives ["50", "60"]; with
                // separator ";|", "a;b|c" gives ["a", "b", "c"].
                return new List<string>(this.m_IonAttributes[name].PossibleVals?.Split(s.ToCharArray()) ?? new string[0]);
            }
            return null;
        }

        /// <summary>
        /// Gets the attributes loaded by ParamList or registered by RegisterAttribute, by full name.
        /// </summary>
        /// <value><see cref="System.Collections.Generic.Dictionary{string, IonApiAttribute}"/> of the attributes</value>
        /// <remarks>
        /// <para>
        /// Gets the attributes of the client, keyed by their full names.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following example prints every loaded attribute:
        /// <code>
        /// foreach (IonApiAttribute attr in client.IonAttributes.Values)
        /// {
        ///     Console.WriteLine(attr.ComponentName + "/" + attr.Name + ": " + attr.Value);
        /// }
        /// </code>
        /// </example>
        public Dictionary<string, IonApiAttribute> IonAttributes
        {
            get { return this.m_IonAttributes; }
        }
        #endregion Properties



        #region Methods


        /// <summary>
        /// Registers a new IonApiAttribute
        /// </summary>
        /// <param name="name">Name of the attribute to be registered</param>
        /// <param name="componentName">Name of the component of the attribute</param>
        /// <param name="value">Value of the attribute</param>
        /// <remarks>
        /// <para>
        /// Registers a new IonApiAttribute.
        /// </para>
        /// </remarks>
        /// <exception cref="System.ArgumentException"></exception>
        /// <example>
        /// static void Main(string[] args)
        /// {
        ///     // Creating the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient"/>
        ///     IonApiClient client = new IonApiClient();
        ///     
        ///     // Set the CALLABEX device tcpip settings
        ///     client.DeviceAddress = IPAddress.Parse("127.0.0.1");
        ///     client.DevicePort = 80;
        ///     client.Username = "admin";
        ///     client.Password = "admin";
        ///     
        ///     client.RegisterAttribute("networkSettings.HostName", "networkSettings", "");
        /// }
        /// </example>
        public void RegisterAttribute(string name, string componentName, string value)
        {
            IonApiAttribute attribute = new IonApiAttribute();
            attribute.Name = name;
            attribute.ComponentName = componentName;
            attribute.Value = value;
            attribute.PossibleVals = null;
            attribute.PossibleValSeparator = null;
            attribute.MeasuringUnit = null;
            attribute.Changed = false;
            // FromServer stays false, and SerializeParamList sends only attributes whose
            // FromServer is true. SetParams therefore never sends a registered attribute unless a
            // later ParamList replaces it with the device's entry of the same name.
            attribute.FromServer = false;

            // An existing entry with the same name is replaced, which drops its possible values,
            // its measuring unit and its FromServer flag.
            lock (m_LockObject)
            {
                this.m_IonAttributes[attribute.Name] = attribute;
            }
            this.OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Creates the request uri for the IonApiCommands 
        /// </summary>
        /// <param name="ionServiceModule">
        /// The IONServiceModule The argument is expressed as a character string that is the file name (with the ".ion" suffix) of the service module that implements the ICSP command being invoked (for example, system.ion).
        /// </param>
        /// <param name="requestType">
        /// The Action or Select type of the request
        /// </param>
        /// <param name="command">
        /// <para>
        /// The command to be executed on the QScaler.
        /// </para>
        /// <para>
        /// The command is passed as character string containing the name of the ICSP command to be executed. 
        /// This string shall exactly match, including the case, the name of the command being invoked.
        /// </para>
        /// </param>
        /// <param name="args">
        /// <para>
        /// Any ICSP Argument Name/value pairs that have to be passed ot the command.
        /// </para>
        /// <para>
        /// Optional sequence of pair of the form name=value, with an &lt;ampersand&gt; (&amp;) separator between each pair. 
        /// Each pair Name/value will be passed to the ICSP Command as an Argument Name/value pair. 
        /// Argument values are URL encoded.
        /// </para>
        /// </param>
        /// <returns><see cref="System.Uri"/> to be used for the request</returns>
        /// <exception cref="System.ArgumentException"></exception>
        private Uri BuildIonApiRequestUri(string ionServiceModule, IonApiRequestType requestType, string command, string args)
        {
            // args is given one leading "&" when it lacks one, so callers may pass either
            // "params=x" or "&params=x". Null or whitespace adds nothing. Values are appended
            // verbatim, so any URL encoding is up to the caller.
            if (string.IsNullOrWhiteSpace(args))
            {
                args = "";
            }
            else if (!args.StartsWith("&"))
            {
                args = "&" + args;
            }
            // Any Protocol value other than HTTPS yields http. The port is always written into the
            // URI, so HTTPS on port 443 still needs DevicePort set to 443.
            string ionProtocol = Protocol == IonApiProtocol.HTTPS ? "https" : "http";
            string action = requestType == IonApiRequestType.Action ? "action" : "sel";
            // An IPv6 address is written in brackets, as a URI requires.
            string host = this.DeviceAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + this.DeviceAddress + "]" : this.DeviceAddress.ToString();
            return new Uri(string.Format("{0}://{1}:{2}/services/{3}?{4}={5}{6}&unused={7}", ionProtocol, host, this.DevicePort, ionServiceModule, action, command, args, DateTime.Now.Ticks.ToString()));
        }

        /// <summary>
        /// Sends a IonApi command by a synchronous call
        /// </summary>
        /// <param name="method">The HttpMethod to be used for the request.</param>
        /// <param name="uri">The uri of the command.</param>
        /// <param name="contentType">
        /// <para>
        /// The content type for the request.
        /// </para>
        /// </param>
        /// <param name="payload">
        /// <para>
        /// The payload for the request.
        /// </para>
        /// </param>
        /// <param name="authRequired">
        /// <para>
        /// Determines whether or not credentials should be added to the request.
        /// </para>
        /// </param>
        /// <param name="timeout">The Timeout in mSeconds after that the network stream will be aborted.</param>
        /// <param name="resultArgs">
        /// <para>
        /// The <see cref="IonApiClient.IonApiResultArgs"/> class object for the result content.
        /// </para>
        /// </param>
        /// <returns>
        /// One of the values of the <see cref="IonApiCallStatus"/> enumeration.
        /// </returns>
        /// <exception cref="System.ArgumentException"></exception>
        private IonApiCallStatus SendIonApiCommand(IonApiHttpMethod method, Uri uri, string contentType, object payload, bool authRequired, int timeout, out IonApiResultArgs resultArgs)
        {
            // Initialize the result to invalid parameters
            IonApiCallStatus callStatus = IonApiCallStatus.Invalid;

            // Check the uri for empty or null
            if (uri == null || string.IsNullOrEmpty(uri.ToString()))
            {
                throw new System.ArgumentException("Uri cannot be empty or null.");
            }

            // If the request will authenticated we need to check the credentials for being null or empty
            if (authRequired)
            {
                // if one of the credentgials is empty we throw an exception
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    throw new System.ArgumentException("Authenticated request requires credentials to be set.");
                }
            }

            // Make sure Nagle algorithm is switched off for all requests
            ServicePointManager.UseNagleAlgorithm = false;

            // Create the web request.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            // Every method other than Get is sent as POST.
            webRequest.Method = method == IonApiHttpMethod.Get ? "GET" : "POST";
            // NoCacheNoStore makes every call reach the device and keeps device answers out of the
            // local cache.
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // A timeout of 0 (IONAPI_USEDEFAULTTIMEOUT) means this.Timeout is used. Example: on a
            // default client, 0 gives 12000 ms and 5000 gives 5000 ms.
            webRequest.Timeout = (timeout == IONAPI_USEDEFAULTTIMEOUT ? this.Timeout : timeout); 

            HttpWebResponse webResponse;
            
            if (authRequired)
            {
                // Add credentials to the request
                NetworkCredential credential = new NetworkCredential();
                credential.UserName = Username;
                if (!string.IsNullOrEmpty(Passphrase))
                {
                    // A passphrase is appended to the password after a colon. Example: password
                    // "p1" with passphrase "p2" sends "p1:p2". An empty passphrase is treated like
                    // null, and "p1" is sent alone.
                    credential.Password = Password + ":" + Passphrase;
                }
                else
                {
                    credential.Password = Password;
                }
                // Turned off so the Windows identity of the process is not offered in place of the
                // device credentials.
                webRequest.UseDefaultCredentials = false;
                // HttpWebRequest sends these credentials only in answer to an authentication
                // challenge from the device, not with the first request.
                webRequest.Credentials = credential;
            }

            if (contentType != null)
            {
                webRequest.ContentType = contentType;
            }

            if (payload != null)
            {
                // GetRequestStream starts sending, so Method, ContentType and Credentials must all
                // be set before this point. HttpWebRequest rejects header changes after it.
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    if (requestStream != null)
                    {
                        // A non-null payload requires contentType. A type containing "text/xml"
                        // expects a string, which is written as text; any other type expects a
                        // byte[], which is written as is.
                        if (contentType.Contains("text/xml"))
                        {
                            // Disposing the writer flushes it and closes requestStream. The outer
                            // using then disposes a stream that is already closed.
                            using (StreamWriter streamWriter = new StreamWriter(requestStream))
                            {
                                streamWriter.Write(payload as string);
                            }
                        }
                        else
                        {
                            byte[] array = payload as byte[];
                            requestStream.Write(array, 0, array.Length);
                        }
                    }
                }
            }

            // The out parameter must be assigned on every path. It stays null unless the device
            // answers 200.
            resultArgs = null;

            try
            {
                // GetResponse throws WebException for 4xx and 5xx statuses, so those go to the
                // catch below rather than the else branch.
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    callStatus = IonApiCallStatus.Completed;
                    resultArgs = new IonApiResultArgs();
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                    // Any other success status, such as 204, has no result to read.
                    webResponse.Close();
                    return callStatus;
                }

                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    resultArgs.ContentType = webResponse.ContentType;

                    // Read payload depending of content type
                    if (resultArgs.ContentType.Contains("text/xml"))
                    {
                        using (var streamReader = new StreamReader(responseStream))
                        {
                            resultArgs.XmlPayload = streamReader.ReadToEnd();
                        }
                    }
                    else
                    {
                        using (var binaryReader = new BinaryReader(responseStream))
                        {
                            // The body length is taken from the Content-Length header, and exactly
                            // that many bytes are read; without the header (chunked) the body is
                            // read to its end.
                            var data = webResponse.ContentLength >= 0 ? binaryReader.ReadBytes((int)webResponse.ContentLength) : this.ReadToEnd(responseStream);
                            resultArgs.DataPayload = data;
                        }
                    }

                    // Read Content-Disposition for a file name if set.
                    if (webResponse.Headers.AllKeys.Contains("Content-Disposition"))
                    {
                        string fileName = webResponse.Headers["Content-Disposition"];
                        // Only the "attachment; filename=" prefix is stripped. Example:
                        // "attachment; filename=sysinfo.zip" gives "sysinfo.zip".
                        resultArgs.Filename = fileName.Replace("attachment; filename=", "");
                    }
                }
            }
            catch (WebException e)
            {
                webResponse = e.Response as HttpWebResponse;
                // The error answer is closed so that its connection is released.
                webResponse?.Close();
                // RequestCanceled comes from HttpWebRequest.Abort. A timeout has status Timeout
                // and is reported as Error, not Cancelled.
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    callStatus = IonApiCallStatus.Cancelled;
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }

            return callStatus;
        }

        /// <summary>
        /// Sends a IonApi command by a asynchronous call
        /// </summary>
        /// <param name="method">
        /// <para>
        /// The Http method to be used
        /// </para>
        /// </param>
        /// <param name="uri">
        /// <para>
        /// The uri of the request.
        /// </para>
        /// </param>
        /// <param name="contentType">
        /// <para>
        /// The content type of the request.
        /// </para>
        /// </param>
        /// <param name="payload">
        /// <para>
        /// The payload of the request.
        /// </para>
        /// </param>
        /// <param name="authRequired">
        /// <para>
        /// Determines whether or not credentials should be added to the request.
        /// </para>
        /// </param>
        /// <param name="timeout">
        /// <para>
        /// The timeout of the request in mSeconds.
        /// </para>
        /// </param>
        /// <param name="callback">
        /// <para>
        /// <see cref="IonApiClient.IonApiResultDelegate"/> delegate to be invoked after the request is
        /// completed or aborted by the timeout.
        /// </para>
        /// </param>
        /// <exception cref="System.ArgumentException"></exception>
        private void SendIonApiCommandAsync(IonApiHttpMethod method, Uri uri, string contentType, object payload, bool authRequired, int timeout, IonApiResultDelegate callback)
        {
            // Check the uri for empty or null
            if (uri == null || string.IsNullOrEmpty(uri.ToString()))
            {
                throw new System.ArgumentException("Uri cannot be empty or null.");
            }

            // If the request will authenticated we need to check the credentials for being null or empty
            if (authRequired)
            {
                // if one of the credentgials is empty we throw an exception
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    throw new System.ArgumentException("Authenticated request requires credentials to be set.");
                }
            }


            // Make sure Nagle algorithm is switched off for all requests
            ServicePointManager.UseNagleAlgorithm = false;

            // Create the web request.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            webRequest.Method = method == IonApiHttpMethod.Get ? "GET" : "POST";
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            webRequest.Timeout = (timeout == IONAPI_USEDEFAULTTIMEOUT ? this.Timeout : timeout);

            if (authRequired)
            {
                // Add credentials to the request
                NetworkCredential credential = new NetworkCredential();
                credential.UserName = Username;
                if (!string.IsNullOrEmpty(Passphrase))
                {
                    credential.Password = Password + ":" + Passphrase;
                }
                else
                {
                    credential.Password = Password;
                }
                webRequest.UseDefaultCredentials = false;
                webRequest.Credentials = credential;
            }


            if (contentType != null)
            {
                webRequest.ContentType = contentType;
            }

            // The request body is written synchronously on the caller's thread; only the wait for
            // the response runs asynchronously.
            if (payload != null)
            {
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    if (requestStream != null)
                    {
                        if (contentType.Contains("text/xml"))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(requestStream))
                            {
                                streamWriter.Write(payload as string);
                            }
                        }
                        else
                        {
                            byte[] array = payload as byte[];
                            requestStream.Write(array, 0, array.Length);
                        }
                    }
                }
            }

            IonApiCallbackContext context = new IonApiCallbackContext();
            context.Request = webRequest;
            context.Response = null;
            context.Callback = callback;
            // The context carries the request and the caller's callback to
            // OnSendIonApiCommandCompleted, which runs on a thread-pool thread. An exception
            // thrown while starting the request reaches the caller directly.
            webRequest.BeginGetResponse(new AsyncCallback(this.OnSendIonApiCommandCompleted), context);
        }

        /// <summary>
        /// This method is called after a asynchronous request is completed 
        /// or timed out.
        /// </summary>
        /// <param name="asyncResult">
        /// <para>
        /// The IAsync continuation object.
        /// </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// A callback for asynchronuous requests handling a IONAPI respone.
        /// </para>
        /// </remarks>
        private void OnSendIonApiCommandCompleted(IAsyncResult asyncResult)
        {

            // AsyncState is always an IonApiCallbackContext here, because SendIonApiCommandAsync
            // is the only place that registers this handler.
            IonApiCallbackContext context = asyncResult.AsyncState as IonApiCallbackContext;
            IonApiCallStatus callStatus = IonApiCallStatus.Invalid;
            IonApiResultArgs resultArgs = null;

          

            
            try
            {
                context.Response = (HttpWebResponse)context.Request.EndGetResponse(asyncResult);

                if (context.Response.StatusCode == HttpStatusCode.OK)
                {
                    callStatus = IonApiCallStatus.Completed;
                    resultArgs = new IonApiResultArgs();
                    
                    using (Stream responseStream = context.Response.GetResponseStream())
                    {
                        resultArgs.ContentType = context.Response.ContentType;

                        // Read payload depending of content type
                        if (resultArgs.ContentType.Contains("text/xml"))
                        {
                            using (var streamReader = new StreamReader(responseStream))
                            {
                                resultArgs.XmlPayload = streamReader.ReadToEnd();
                                // On this asynchronous path an HTTP 200 is not enough. If the
                                // ionrsp root has a stat attribute that is not "ok" (compared
                                // case-insensitively), the result becomes Error. Example:
                                // stat="OK" stays Completed and stat="fail" becomes Error. A body
                                // with no ionrsp root, or no stat attribute, stays Completed.
                                // Malformed XML makes XDocument.Parse throw, and the general catch
                                // below maps that to Error.
                                string stat = XDocument.Parse(resultArgs.XmlPayload).Element("ionrsp")?.Attribute("stat")?.Value;
                                if (!string.IsNullOrEmpty(stat) && string.Compare(stat, "ok", true) != 0)
                                {
                                    callStatus = IonApiCallStatus.Error;
                                }
                            }
                        }
                        else
                        {
                            using (var binaryReader = new BinaryReader(responseStream))
                            {
                                var data = context.Response.ContentLength >= 0 ? binaryReader.ReadBytes((int)context.Response.ContentLength) : this.ReadToEnd(responseStream);
                                resultArgs.DataPayload = data;
                            }
                        }
                        // Read Content-Disposition for a file name if set.
                        if (context.Response.Headers.AllKeys.Contains("Content-Disposition"))
                        {
                            string fileName = context.Response.Headers["Content-Disposition"];
                            resultArgs.Filename = fileName.Replace("attachment; filename=", "");
                        }
                    }
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }
            catch (WebException e)
            {
                context.Response = e.Response as HttpWebResponse;
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    callStatus = IonApiCallStatus.Cancelled;
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }
            catch(Exception e)
            {
                // Any other failure, such as malformed XML or an unreadable body, also maps to
                // Error. resultArgs may then be partly filled.
                callStatus = IonApiCallStatus.Error;
            }
            // The response is closed on every path, so that its connection is released.
            context.Response?.Close();

            try
            {
                // Invoke the callback for handling the result
                if (context.Callback != null)
                {
                    // The callback runs exactly once per request, after all result handling. It
                    // gets null resultArgs unless the device answered 200.
                    context.Callback.Invoke(callStatus, resultArgs);
                }
            }
            catch (Exception ex)
            {
                // The ...Result handlers of the client already wrap subscriber exceptions in
                // IonApiException, so such a failure arrives here wrapped twice. Nothing on this
                // completion thread catches the rethrown exception.
                throw new Exception("An exception was thrown by a callback of a SendIonAPICommandAsync.", ex);
            }
        }

        /// <summary>
        /// Sends a IonApi command by a asynchronous call
        /// </summary>
        /// <param name="uri">
        /// <para>
        /// The uri of the request.
        /// </para>
        /// </param>
        /// <param name="contentType">
        /// <para>
        /// The content type of the request.
        /// </para>
        /// </param>
        /// <param name="payload">
        /// <para>
        /// The payload of the request.
        /// </para>
        /// </param>
        /// <param name="authRequired">
        /// <para>
        /// Determines whether or not credentials should be added to the request.
        /// </para>
        /// </param>
        /// <param name="timeout">
        /// <para>
        /// The timeout of the request in mSeconds.
        /// </para>
        /// </param>
        /// <param name="callback">
        /// <para>
        /// <see cref="IonApiClient.IonApiResultDelegate"/> delegate to be invoked after the request is
        /// completed or aborted by the timeout.
        /// </para>
        /// </param>
        /// <exception cref="System.ArgumentException"></exception>        
        private void SendIonApiCommandGetMultipart(Uri uri, string contentType, object payload, bool authRequired, int timeout,
            IonApiResultDelegate callback, IonApiHelperMultipart multipartReader, IonApiMultipartDelegate multipartCallback)
        {
            // Check the uri for empty or null
            if (uri == null || string.IsNullOrEmpty(uri.ToString()))
            {
                throw new System.ArgumentException("Uri cannot be empty or null.");
            }

            // If the request will authenticated we need to check the credentials for being null or empty
            if (authRequired)
            {
                // if one of the credentgials is empty we throw an exception
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    throw new System.ArgumentException("Authenticated request requires credentials to be set.");
                }
            }

            // Make sure Nagle algorithm is switched off for all requests
            ServicePointManager.UseNagleAlgorithm = false;

            // Create the web request.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            // The event stream is always fetched with GET. Events passes a null payload, and
            // GetRequestStream throws ProtocolViolationException for a GET request.
            webRequest.Method = "GET";
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // The literal 0 has the same meaning as IONAPI_USEDEFAULTTIMEOUT.
            webRequest.Timeout = (timeout == 0 ? this.Timeout : timeout);

            if (authRequired)
            {
                // Add credentials to the request
                NetworkCredential credential = new NetworkCredential();
                credential.UserName = Username;
                if (!string.IsNullOrEmpty(Passphrase))
                {
                    credential.Password = Password + ":" + Passphrase;
                }
                else
                {
                    credential.Password = Password;
                }
                webRequest.UseDefaultCredentials = false;
                webRequest.Credentials = credential;
            }

            if (contentType != null)
            {
                webRequest.ContentType = contentType;
            }

            if (payload != null)
            {
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    if (requestStream != null)
                    {
                        if (contentType.Contains("text/xml"))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(requestStream))
                            {
                                streamWriter.Write(payload as string);
                            }
                        }
                        else
                        {
                            byte[] array = payload as byte[];
                            requestStream.Write(array, 0, array.Length);
                        }
                    }
                }
            }

            IonApiMultipartCallbackContext context = new IonApiMultipartCallbackContext();
            context.Request = webRequest;
            context.Response = null;
            context.Callback = callback;
            context.MultipartReader = multipartReader;
            context.MultipartCallback = multipartCallback;
            webRequest.BeginGetResponse(new AsyncCallback(this.OnSendIonApiCommandGetMultipartCompleted), context);
        }

        /// <summary>
        /// Completion handler for the event stream. It checks for a multipart/x-mixed-replace
        /// answer, hands the open response to the multipart reader, and then reports the final
        /// status once.
        /// </summary>
        private void OnSendIonApiCommandGetMultipartCompleted(IAsyncResult asyncResult)
        {
            IonApiMultipartCallbackContext context = asyncResult.AsyncState as IonApiMultipartCallbackContext;
            IonApiCallStatus callStatus = IonApiCallStatus.Invalid;
            // Unlike the plain asynchronous path, the callback here always receives an empty
            // IonApiResultArgs that is never null.
            IonApiResultArgs resultArgs = new IonApiResultArgs();

            try
            {
                context.Response = (HttpWebResponse)context.Request.EndGetResponse(asyncResult);

                if (context.Response.StatusCode == HttpStatusCode.OK)
                {
                    string contentType = context.Response.ContentType;

                    // check for multipart content
                    if (contentType.IndexOf("multipart/x-mixed-replace") >= 0)
                    {
                        // Completed is set before the parts are read. The callback therefore
                        // reports Completed whenever ReadParts returns normally, whatever ended
                        // the stream.
                        callStatus = IonApiCallStatus.Completed;
                        
                        // Example: "multipart/x-mixed-replace; boundary=abc" splits on ';' and ' '
                        // into "multipart/x-mixed-replace" and "boundary=abc", which gives the
                        // boundary "abc". Without a boundary token the boundary stays empty.
                        string[] args = contentType.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        string boundary = string.Empty;
                        foreach (string arg in args)
                        {
                            if (arg.StartsWith("boundary="))
                            {
                                boundary = arg.Replace("boundary=", "");
                                break;
                            }
                        }
                        // The completion callback below is invoked only after ReadParts returns.
                        context.MultipartReader.ReadParts(context, boundary, true);
                    }
                    else
                    {
                        callStatus = IonApiCallStatus.Error;
                        // Any other content type is treated as Error, and the body is closed so
                        // the connection is released.
                        context.Response.GetResponseStream().Close();
                    }
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                    context.Response.Close();
                }
            }
            catch (WebException e)
            {
                context.Response = e.Response as HttpWebResponse;
                context.Response?.Close();
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    callStatus = IonApiCallStatus.Cancelled;
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }

            try
            {
                // Invoke the callback for handling the result
                if (context.Callback != null)
                {
                    context.Callback.Invoke(callStatus, resultArgs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("An exception was thrown by a callback of a SendIonAPICommandMultipart.", ex);
            }
        }

        /// <summary>
        /// Sends a IonApi commands by a asynchronous call for uploading a file
        /// </summary>
        /// <param name="uri">
        /// <para>
        /// The uri of the request.
        /// </para>
        /// </param>
        /// <param name="authRequired">
        /// <para>
        /// Determines whether or not credentials should be added to the request.
        /// </para>
        /// </param>       
        /// <param name="files">
        /// <para>
        /// Full names of the files to be uploaded
        /// </para>
        /// </param>
        /// <param name="additionalHeaders">
        /// <para>
        /// Additional Headers for upload
        /// </para>
        /// </param>
        /// <param name="callback">
        /// <para>
        /// <see cref="IonApiClient.IonApiResultDelegate"/> delegate to be invoked after the request is
        /// completed or aborted by the timeout.
        /// </para>
        /// </param>
        /// <exception cref="System.ArgumentException"></exception>        
        private void SendIonApiCommandUploadFile(Uri uri, bool authRequired, int timeout,
            List<string> files, Dictionary<string, string> additionalHeaders, IonApiResultDelegate callback)
        {
            // Check the uri for empty or null
            if (uri == null || string.IsNullOrEmpty(uri.ToString()))
            {
                throw new System.ArgumentException("Uri cannot be empty or null.");
            }

            // If the request will authenticated we need to check the credentials for being null or empty
            if (authRequired)
            {
                // if one of the credentgials is empty we throw an exception
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    throw new System.ArgumentException("Authenticated request requires credentials to be set.");
                }
            }

            // Make sure Nagle algorithm is switched off for all requests
            ServicePointManager.UseNagleAlgorithm = false;

            // Create the web request.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            webRequest.Method = "POST";
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            webRequest.Timeout = (timeout == 0 ? this.Timeout : timeout);
            // The boundary is the fixed FILEBOUNDARY text. Every part header and the closing line
            // written in OnSendIonApiCommandUploadFileCompleted use the same value.
            webRequest.ContentType = "multipart/form-data; boundary=" + FILEBOUNDARY;

            // Add additional headers
            if (additionalHeaders != null && additionalHeaders.Count > 0)
            {
                foreach(KeyValuePair<string, string> kvp in additionalHeaders)
                {
                    // Headers are set through the indexer. A key that HttpWebRequest treats as
                    // restricted, such as Content-Type or Content-Length, throws ArgumentException
                    // here.
                    webRequest.Headers[kvp.Key] = kvp.Value;
                }
            }

            if (authRequired)
            {
                // Add credentials to the request
                NetworkCredential credential = new NetworkCredential();
                credential.UserName = Username;
                if (!string.IsNullOrEmpty(Passphrase))
                {
                    credential.Password = Password + ":" + Passphrase;
                }
                else
                {
                    credential.Password = Password;
                }
                webRequest.UseDefaultCredentials = false;
                webRequest.Credentials = credential;
            }

            IonApiCallbackUploadContext context = new IonApiCallbackUploadContext();
            context.Request = webRequest;
            context.Response = null;
            context.Callback = callback;
            context.Files = files;
            // Unlike the other asynchronous sends, the file body is written in the completion
            // handler rather than on the caller's thread.
            webRequest.BeginGetRequestStream(new AsyncCallback(this.OnSendIonApiCommandUploadFileCompleted), context);
        }

        /// <summary>
        /// Completion handler for the upload. It writes each file as a multipart/form-data part,
        /// then waits synchronously for the response and reports once through the callback.
        /// </summary>
        private void OnSendIonApiCommandUploadFileCompleted(IAsyncResult asyncResult)
        {
            IonApiCallbackUploadContext context = asyncResult.AsyncState as IonApiCallbackUploadContext;
            HttpWebRequest webRequest = context.Request;
            Stream stream = null;


            try
            {
                stream = webRequest.EndGetRequestStream(asyncResult);
                // Each file is written with its own part header and the closing delimiter. The
                // callers in this class pass a one-element list.
                foreach (string filename in context.Files)
                {
                    FileInfo fileToUpload = new FileInfo(filename);

                    // Example: for C:\pkg\a.zip the header is "--fileboundary", CRLF,
                    // "Content-Disposition: form-data; name="File1"; filename="a.zip"", CRLF,
                    // "Content-Type: application/octet-stream", then a blank line. Only
                    // FileInfo.Name is sent, never the directory.
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"File1\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                                             FILEBOUNDARY, fileToUpload.Name);
                    byte[] headerbuffer = Encoding.UTF8.GetBytes(header);
                    string footer = "\r\n--" + FILEBOUNDARY + "--\r\n";
                    byte[] footerbuffer = Encoding.UTF8.GetBytes(footer);
                   
                    using (Stream outfile = fileToUpload.OpenRead())
                    {
                        //Write prefix
                        stream.Write(headerbuffer, 0, headerbuffer.Length);

                        // Send Content
                        byte[] fbuffer = new byte[4096];
                        int offset = 0;
                        long total = outfile.Length;
                        // The file is copied in reads of up to 4096 bytes, and Read returns the
                        // count actually read. Example: a 10000-byte file is sent as 4096, 4096
                        // and 1808 bytes.
                        while ((offset = outfile.Read(fbuffer, 0, fbuffer.Length)) > 0)
                        {
                            stream.Write(fbuffer, 0, offset);
                            stream.Flush();
                        }

                        // Write post
                        stream.Write(footerbuffer, 0, footerbuffer.Length);
                        outfile.Close();
                    }
                }
                // Closing the stream completes the request body, so it must happen before
                // GetResponse below. No ContentLength is set, so with HttpWebRequest's default
                // write buffering the whole body is held in memory until this point.
                stream.Close();
            }
            catch (Exception e)
            {
                // A failure while getting the request stream, or while opening or writing any
                // file, reports Error with null result args, and no response is requested.
                try
                {
                    // Invoke the callback for handling the result
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(IonApiCallStatus.Error, null);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("An exception was thrown by a callback of a SendIonApiCommandUploadFile.", ex);
                }
                return;
            }

            IonApiCallStatus callStatus = IonApiCallStatus.Invalid;
            IonApiResultArgs resultArgs = null;

            try
            {
                // GetResponse is synchronous here. It blocks this thread-pool thread until the
                // device answers or the request Timeout elapses.
                context.Response = (HttpWebResponse)context.Request.GetResponse();

                if (context.Response.StatusCode == HttpStatusCode.OK)
                {
                    callStatus = IonApiCallStatus.Completed;
                    resultArgs = new IonApiResultArgs();

                    using (Stream responseStream = context.Response.GetResponseStream())
                    {
                        resultArgs.ContentType = context.Response.ContentType;

                        // Read payload depending of content type
                        if (resultArgs.ContentType.Contains("text/xml"))
                        {
                            using (var streamReader = new StreamReader(responseStream))
                            {
                                resultArgs.XmlPayload = streamReader.ReadToEnd();
                                string stat = XDocument.Parse(resultArgs.XmlPayload).Element("ionrsp")?.Attribute("stat")?.Value;
                                // The upload path is stricter than the plain asynchronous one: a
                                // missing ionrsp root or a missing stat attribute also gives
                                // Error. Example: <ionrsp stat="ok"/> is Completed and <ionrsp/>
                                // is Error. Non-XML responses are not read at all; they stay
                                // Completed with no payload.
                                if (string.IsNullOrEmpty(stat) || (!string.IsNullOrEmpty(stat) && string.Compare(stat,"ok", true) != 0))
                                {
                                    callStatus = IonApiCallStatus.Error;
                                }
                            }
                        }
                    }
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }
            catch (WebException e)
            {
                context.Response = e.Response as HttpWebResponse;
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    callStatus = IonApiCallStatus.Cancelled;
                }
                else
                {
                    callStatus = IonApiCallStatus.Error;
                }
            }
            catch (Exception e)
            {
                callStatus = IonApiCallStatus.Error;
            }
            context.Response?.Close();

            try
            {
                // Invoke the callback for handling the result
                if (context.Callback != null)
                {
                    context.Callback.Invoke(callStatus, resultArgs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("An exception was thrown by a callback of a SendIonApiCommandUploadFile.", ex);
            }
        }

        #region Helpers

        /// <summary>
        /// Converts a string to a xml text.
        /// </summary>
        /// <param name="s">The string to be converted.</param>
        /// <returns>
        /// <para>
        /// The converted xml text.
        /// </para>
        /// </returns>
        private string ToXml(string s)
        {
            string result = s;
            if (!string.IsNullOrEmpty(result))
            {
                // Ampersands are replaced first so that the ampersands introduced by the other
                // entities are not escaped again. Example: "a<b" becomes "a&lt;b"; replacing "&"
                // last would turn it into "a&amp;lt;b". Null and empty strings are returned
                // unchanged.
                result = result.Replace("&", "&amp;");
                result = result.Replace("<", "&lt;");
                result = result.Replace(">", "&gt;");
                result = result.Replace("\"", "&quot;");
                result = result.Replace("'", "&apos;");
            }
            return result;
        }

        /// <summary>
        /// Convers an xml text to string.
        /// </summary>
        /// <param name="s">The string to ne converted.</param>
        /// <returns>
        /// <para>
        /// The converted string content.
        /// </para>
        /// </returns>
        private string FromXml(string s)
        {
            string result = s;
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace("&apos;", "'");
                result = result.Replace("&quot;", "\"");
                result = result.Replace("&gt;", ">");
                result = result.Replace("&lt;", "<");
                // "&amp;" is decoded last so that an escaped entity is decoded only once. Example:
                // "&amp;lt;" becomes "&lt;", not "<". This order mirrors ToXml, so
                // FromXml(ToXml(s)) returns s.
                result = result.Replace("&amp;", "&");
            }
            return result;
        }
         

        /// <summary>
        /// Reads a response body to its end, for an answer without Content-Length.
        /// </summary>
        /// <param name="stream">The response stream.</param>
        /// <returns>
        /// <para>
        /// The bytes of the body.
        /// </para>
        /// </returns>
        private byte[] ReadToEnd(Stream stream)
        {
            using (MemoryStream body = new MemoryStream())
            {
                stream.CopyTo(body);
                return body.ToArray();
            }
        }

        #endregion Helpers

        #endregion Methods

        #region Events

        // The INotifyPropertyChanged implementation
        /// <summary>
        /// Occurs when the value of a property is changed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs when the value of a property is changed.
        /// </para>
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called to raise the PropertyChanged event.
        /// </summary>
        /// <param name="info"></param>
        /// <remarks>
        /// <para>
        /// Called to raise the PropertyChanged event.
        /// </para>
        /// </remarks>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        // The INotifyCollectionChanged implementation
        /// <summary>
        /// Occurs when a collection changes.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Occurs when an items gets added, removed, cleared,
        /// </para>
        /// </remarks>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Called to raise the <see cref="System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged"/> event.
        /// </summary>
        /// <param name="action">One of the <see cref="System.Collections.Specialized.NotifyCollectionChangedAction"/> values.</param>
        /// <remarks>
        /// <para>
        /// Occurs when an items gets added, removed, cleared,
        /// </para>
        /// </remarks>
        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
            }
        }

        #endregion Events

        #region Miscellanous

        /// <summary>
        /// The lock object is static, so every IonApiClient instance in the process serializes
        /// attribute access on the same monitor.
        /// </summary>
        private static object m_LockObject = new object();
        #endregion Miscellanous
    }
}
