using System;

namespace IonApi
{
    public partial class IonApiClient
    {
        #region IonAPI.Program.Types


        /// <summary>
        /// Delegate for the method call for handling SetParams result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous SetParams method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.SetParamsAsync"/>
        public delegate void SetParamsResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling ParamLisst result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous ParamList method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.ParamListAsync"/>
        public delegate void ParamListResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling ReloadParams result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous ReloadParams method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.ReloadParamsAsync"/>
        public delegate void ReloadParamsResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling SaveParams result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous SaveParams method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.SaveParamsAsync"/>
        public delegate void SaveParamsResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling ResetParams result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous ResetParams method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.ResetParamsAsync"/>
        public delegate void ResetParamsResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling GetDisplayOutputSnapshot result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous GetDisplayOutputSnapshot method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.GetDisplayOutputSnapshotAsync"/>
        public delegate void GetDisplayOutputSnapshotResultDelegate(IonApiCallStatus callStatus, byte[] buffer);

        /// <summary>
        /// Delegate for the method call for handling SetDisplayOutputSnapshot result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous SetDisplayOutputSnapshot method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.SetDisplayOutputSnapshotAsync"/>
        public delegate void SetDisplayOutputSnapshotResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling GetSelectedTileSnapshot result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous GetSelectedTileSnapshot method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.GetSelectedTileSnapshotAsync"/>
        public delegate void GetSelectedTileSnapshotResultDelegate(IonApiCallStatus callStatus, byte[] buffer);


        /// <summary>
        /// Delegate for the method call for handling SetSelectedTileSnapshot result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous SetSelectedTileSnapshot method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.SetSelectedTileSnapshotAsync"/>
        public delegate void SetSelectedTileSnapshotResultDelegate(IonApiCallStatus callStatus);



        /// <summary>
        /// Delegate for the method call for handling SysInfo result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous SysInfo method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.SysInfoAsync"/>
        public delegate void SysInfoResultDelegate(IonApiCallStatus callStatus, string filename, byte[] buffer);

        /// <summary>
        /// Delegate for the method call for handling OemPackage result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type. 
        /// The event is raised by an asynchronous OemPackage method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.OemPackageAsync"/>
        public delegate void OemPackageResultDelegate(IonApiCallStatus callStatus);


        /// <summary>
        /// Delegate for the method call for handling CheckInContent complete result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type.
        /// The event is raised by an asynchronous CheckInContent method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.CheckInContentAsync"/>
        public delegate void CheckInContentResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling Events complete result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type.
        /// The event is raised by an asynchronous Events method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.Events"/>
        public delegate void EventsResultDelegate(IonApiCallStatus callStatus);

        /// <summary>
        /// Delegate for the method call for handling asynchronous Events result.
        /// </summary>
        /// <param name="callStatus">
        /// <para>
        /// One of the values of the <see cref="CALLABEX.NetLinx.IonApi.IonApiClient.IonApiCallStatus"/> enumeration.
        /// </para>
        /// </param> 
        /// <param name="ev">
        /// <para>
        /// <see cref="CALLABEX.NetLinx.IonApi.IonApiEvent"/> event that has been received.
        /// </para>
        /// </param>
        /// <example>
        /// To use this delegate in your own application, create a method whose signature matches this delegate type and whose return 
        /// type is void, and register it with the event, which is of this callback type.
        /// The event is raised by an asynchronous Events method.
        /// </example>
        /// <seealso cref="CALLABEX.NetLinx.IonApi.IonApiClient.Events"/>
        public delegate void EventReceivedDelegate(IonApiCallStatus callStatus, IonApiEvent ev);

        #endregion IonApi.Program.Types
    }
}
