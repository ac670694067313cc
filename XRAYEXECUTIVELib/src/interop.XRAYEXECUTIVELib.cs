#pragma warning disable CS1591

namespace XRAYEXECUTIVELib
{
    /// <summary>
    /// FHidden keeps the sink helper out of type-library browsers, and ClassInterfaceType.None
    /// makes COM see only the interfaces it implements, with no generated class interface.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IXRayExecEvents_SinkHelper : _IXRayExecEvents
    {
        
        /// <summary>
        /// Cookie slot that the constructor sets to zero; it is public, so code outside the helper
        /// can read and write it.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Internal, so only code in this assembly can create sink helpers.
        /// </summary>
        internal _IXRayExecEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }
    
    internal sealed partial class _IXRayExecEvents_EventProvider : _IXRayExecEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Set only by the constructor's cast, so Init can call FindConnectionPoint only after
        /// construction.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Null until Init runs, which replaces it with a new empty list.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null until Init stores what FindConnectionPoint returned.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Needs m_ConnectionPointContainer already set. A failing HRESULT from FindConnectionPoint
        /// surfaces as an exception before the two assignments below, so both fields keep their
        /// earlier values in that case.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            // The Guid(byte[]) constructor requires exactly 16 bytes and throws ArgumentException
            // for any other length.
            System.Guid g = new System.Guid(new byte[] { 209, 97, 24, 147, 225, 216, 232, 17, 181, 104, 8, 0, 32, 12, 154, 102 });
            // The interface signature takes the GUID by ref, which is why it is held in a local
            // rather than passed inline.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            this.m_ConnectionPoint = pCP;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Only casts and stores the container. An object that does not implement
        /// IConnectionPointContainer throws InvalidCastException here, and no connection point is
        /// looked up until Init runs.
        /// </summary>
        public _IXRayExecEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// ReleaseConnectionPoint runs first. SuppressFinalize then tells the garbage collector not
        /// to run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            ReleaseConnectionPoint();
            System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// The Guid is the interface ID that QueryInterface receives when a COM object is cast to
    /// IXRayExec, and ComImport marks the interface as defined by COM rather than by managed code.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.ComConversionLoss()]
    [System.Runtime.InteropServices.Guid("93183AC0-D8E1-11E8-B568-0800200C9A66")]
    [System.Runtime.InteropServices.ComImport()]
    public interface IXRayExec
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void Load();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int GetCount();
        
        /// <summary>
        /// Returned as a raw IntPtr, so the marshaler converts and frees nothing. Nothing here
        /// reads the memory behind it or releases it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        System.IntPtr GetPrograms();
        
        /// <summary>
        /// The marshaler turns the returned BSTR into a managed string and frees the BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetProgramName(
                    [System.Runtime.InteropServices.In()] int ProgramType);
        
        /// <summary>
        /// [In] on both parameters means nothing is copied back to the caller. PatientID is passed
        /// as a freshly allocated BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void Execute(
                    [System.Runtime.InteropServices.In()] int ProgramType, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PatientID);
        
        /// <summary>
        /// Dispatch IDs skip 6 through 10, and this method takes 16 although it is declared after
        /// 5. For a ComImport interface, the vtable slots follow declaration order, so moving
        /// members would send early-bound calls to the wrong slots, while the DispIds only govern
        /// late binding.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        void ExecuteForOneClick(
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string xrayPgInfo, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrPatientInfo);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void New();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void Delete();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void Save();
        
        /// <summary>
        /// The parent window handle travels as a 32-bit int. In a 64-bit process, a caller
        /// converting an IntPtr handle with ToInt32 gets an OverflowException if the value does not
        /// fit. The position and size are shorts, limited to -32768 through 32767.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        void CreateConfigDlg(
                    [System.Runtime.InteropServices.In()] int ParentHWND, 
                    [System.Runtime.InteropServices.In()] short Left, 
                    [System.Runtime.InteropServices.In()] short Top, 
                    [System.Runtime.InteropServices.In()] short Width, 
                    [System.Runtime.InteropServices.In()] short Height);
        
        /// <summary>
        /// pUnk is marshaled as an IUnknown pointer, so any COM-visible object can be passed, and
        /// null passes a null pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        void SetADOConnection(
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnk, 
                    [System.Runtime.InteropServices.In()] int ParentHWND);
    }

    /// <summary>
    /// Because of ComImport and this Guid, new XRayExecClass() asks COM to create the object with
    /// this class ID, which fails with a COMException when the class is not registered.
    /// ComSourceInterfaces names _IXRayExecEvents as the event source interface in a
    /// double-null-terminated list.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("931861D2-D8E1-11E8-B568-0800200C9A66")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("XRAYEXECUTIVELib._IXRayExecEvents\0\0")]
    [System.Runtime.InteropServices.ComImport()]
    public class XRayExecClass : IXRayExec, XRayExec, _IXRayExecEvents_Event
    {
        
        /// <summary>
        /// extern with InternalCall gives no managed body: the runtime forwards each call to the
        /// underlying COM object. The DispIds here repeat those of IXRayExec.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern void Load();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual extern int GetCount();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        public virtual extern System.IntPtr GetPrograms();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetProgramName(
                    [System.Runtime.InteropServices.In()] int ProgramType);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        public virtual extern void Execute(
                    [System.Runtime.InteropServices.In()] int ProgramType, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PatientID);
        
        /// <summary>
        /// Both strings go out as BSTRs and nothing comes back, matching slot 16 of the interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        public virtual extern void ExecuteForOneClick(
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string xrayPgInfo, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrPatientInfo);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        public virtual extern void New();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        public virtual extern void Delete();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        public virtual extern void Save();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        public virtual extern void CreateConfigDlg(
                    [System.Runtime.InteropServices.In()] int ParentHWND, 
                    [System.Runtime.InteropServices.In()] short Left, 
                    [System.Runtime.InteropServices.In()] short Top, 
                    [System.Runtime.InteropServices.In()] short Width, 
                    [System.Runtime.InteropServices.In()] short Height);
        
        /// <summary>
        /// Same marshaling as the interface: pUnk as IUnknown and the window handle as a 32-bit
        /// int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        public virtual extern void SetADOConnection(
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnk, 
                    [System.Runtime.InteropServices.In()] int ParentHWND);
    }
}
#pragma warning restore CS1591
