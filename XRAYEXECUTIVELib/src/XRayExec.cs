/*
 * Declares the COM interop types for the XRAYEXECUTIVELib type library, with missing-XML-comment
 * warnings turned off. XRayExec joins IXRayExec with the event interface, and CoClass maps it to
 * XRayExecClass. ComEventInterface ties _IXRayExecEvents_Event to _IXRayExecEvents_EventProvider,
 * whose ReleaseConnectionPoint unadvises every sink under a lock on the provider.
 */
#pragma warning disable CS1591

namespace XRAYEXECUTIVELib
{
    /// <summary>
    /// CoClass lets callers write new XRayExec() on this interface; the runtime creates an
    /// XRayExecClass instead.
    /// </summary>
    [System.Runtime.InteropServices.CoClass(typeof(XRayExecClass))]
    [System.Runtime.InteropServices.Guid("93183AC0-D8E1-11E8-B568-0800200C9A66")]
    [System.Runtime.InteropServices.ComImport()]
    public interface XRayExec : IXRayExec, _IXRayExecEvents_Event
    {
    }

    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.Guid("931861D1-D8E1-11E8-B568-0800200C9A66")]
    [System.Runtime.InteropServices.ComImport()]
    public interface _IXRayExecEvents
    {
    }

    [System.Runtime.InteropServices.ComEventInterface(typeof(_IXRayExecEvents), typeof(_IXRayExecEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface _IXRayExecEvents_Event
    {
    }

    internal sealed partial class _IXRayExecEvents_EventProvider
    {
        /// <summary>
        /// Init에서 준비한 연결점의 모든 싱크 연결을 해제하고 COM 참조를 돌려줌
        /// </summary>
        private void ReleaseConnectionPoint()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // With no connection point the method does nothing, and because the field is
                // nulled at the end, a repeat call is a no-op.
                if (this.m_ConnectionPoint != null)
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        foreach (_IXRayExecEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                        {
                            // Each helper's cookie identifies its own advise, so Unadvise stops
                            // the source from calling that sink.
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        }
                        this.m_aEventSinkHelpers = null;
                    }

                    // ReleaseComObject frees the connection point now instead of waiting for
                    // garbage collection.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
#pragma warning restore CS1591
