/*
 * Creates a Direct3D device through NativeGlobals and turns its feature level into a number: 110
 * for 11_0, down to 91 for 9_1, with 0 meaning none found yet. GetDXLevel acquires the device the
 * first time it is asked.
 */
using System;

namespace SysUtil{
    public class SystemCaps : IDisposable {
        int m_hrD3D;
        uint m_uiMaxDXLevel;

        public SystemCaps() {
            m_uiMaxDXLevel = 0u;
            m_hrD3D = NativeGlobals.DefaultD3DResult;
        }

        /// <summary>
        /// The HRESULT is kept in m_hrD3D. A negative result returns false and leaves the level
        /// unchanged, and a feature level below 9_1 also leaves it at 0.
        /// </summary>
        public bool AcquireD3D() {
            int hr = NativeGlobals.CreateD3DDevice();
            m_hrD3D = hr;
            if (hr >= 0) {
                if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_11_0) {
                    m_uiMaxDXLevel = 110u;
                } else if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_1) {
                    m_uiMaxDXLevel = 101u;
                } else if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_0) {
                    m_uiMaxDXLevel = 100u;
                } else if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_3) {
                    m_uiMaxDXLevel = 93u;
                } else if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_2) {
                    m_uiMaxDXLevel = 92u;
                } else if (NativeGlobals.FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_1) {
                    m_uiMaxDXLevel = 91u;
                }

                return true;
            }

            return false;
        }
        public bool ReleaseD3D() {
            NativeGlobals.ReleaseD3DDevice();
            return true;
        }
        /// <summary>
        /// A level of 0 triggers AcquireD3D, so after a failed or below-9_1 probe every call tries
        /// again.
        /// </summary>
        public uint GetDXLevel() {
            if (m_uiMaxDXLevel == 0u){
                AcquireD3D();
            }
            return m_uiMaxDXLevel;
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
