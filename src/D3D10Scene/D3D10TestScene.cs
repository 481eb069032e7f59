/*
 * Holds the render and carousel state of a Direct3D 11 scene and exposes the calls a host uses to
 * steer it: mouse input, render-flag masks, speeds, scrolling and shutdown. Incoming mouse
 * coordinates are multiplied by m_fSizePerc before use, so stored positions and hit tests work in
 * scaled space. The carousel state lives in m_nState as an eFMEState value. Reported view changes
 * go to the vtptr callback as a from-view/to-view pair, with m_eLastFromViewReported and
 * m_eLastToViewReported used to suppress repeats. State changes made without reporting are counted
 * in m_iStateCheckpointCount and flushed by the next reporting call. Explicit disposal releases
 * the scene, while finalization only stops the rendering thread.
 */
using System;

namespace D3D10Scene {
    public partial class D3D10TestScene : IDisposable {
        public System.Threading.Thread othread;
        /// <summary>
        /// ShutdownThreads polls this flag and treats it turning false as the rendering thread
        /// having stopped; shutdown forces it to false at the end.
        /// </summary>
        public bool bRenderingThreadStarted;
        public bool m_bShutdown;
        public bool ShouldRun;
        public bool m_bRendered;
        /// <summary>
        /// HRESULT from device setup; GetInitResult turns success codes into 0.
        /// </summary>
        int m_hrD3DInit;
        unsafe SimpleSceneGraph **m_pSceneGraphs, m_pArmsGraphs;
        unsafe SimpleSceneGraph* m_pPictureGraph, m_pStaticGraph;
        unsafe ID3D11DeviceContext* m_pD3D11DeviceContext;
        unsafe ID3D11Device *m_pD3D11Device;
        unsafe ID3D11Texture2D *m_pTexture2D11, m_pTexture2D112, m_pTexture2D112Dual;
        unsafe ID3D11Texture2D *m_pTexture2D11Depth, m_pTexture2D11DepthDual, m_pTexture2DNormals, m_pTexture2D113, m_pTexture2D113Dual;
        unsafe ID3D11BlendState *m_pTransparentBlendState, m_pNonTransBlendState;
        unsafe ID3D11Buffer *m_pCBVSPerObject, m_pCBVSPerFrame, m_pCBPSConstants;
        unsafe ID3D11RenderTargetView *m_pRenderTargetView11, m_pRenderTargetView112, m_pRenderTargetView112Dual, m_pRenderTargetViewNormals;
        unsafe ID3D11ShaderResourceView *m_pShaderResourceView, m_pShaderResourceViewDual, m_pShaderResourceView2, m_pShaderResourceViewNormals, m_pShaderResourceView3, m_pShaderResourceView3Dual;
        unsafe ID3D11DepthStencilView *m_pDepthStencilView, m_pDepthStencilViewDual;
        unsafe ID3D11DepthStencilState *m_pDepthStencilState;
        unsafe ID3D11SamplerState *m_pSamLinear;
        unsafe SimpleShaderType* m_pArmsShader;
        unsafe SimpleShaderType* m_pBoxesShader;
        unsafe SimpleShaderType *m_pPictureShader;
        unsafe SimpleShaderType *m_pStaticShader;
        unsafe SimpleShaderType* m_pFSShader;
        unsafe SimpleShaderType* m_pFSShaderDual;

        unsafe ID3D11RasterizerState *m_pRasterizerStateWire, m_pRasterizerStateNormal;
        unsafe ID3D11InputLayout *m_pVertexLayout11;
        D3D_FEATURE_LEVEL m_Level;
        uint NUM_COLS, NUM_ROWS;
        float COL_DIST, ROW_HEIGHT, ROW_DEPTH, START_HEIGHT;
        int START_DIST;
        /// <summary>
        /// Factor applied to every incoming mouse coordinate; ChangePercentSize sets it and then
        /// calls Resize.
        /// </summary>
        float m_fSizePerc;
        bool m_bWireframe;
        bool m_bSecondaryWireframe;
        bool m_bAntiAlias;
        bool m_bResetScene;
        bool m_bTesselationEnabled;
        bool m_bSecondaryTesselationEnabled;
        bool m_bSecondaryReflections;
        bool m_bReflections;
        bool m_bSecondaryLighting;
        bool m_bLighting;
        bool m_bTransparency;
        bool m_bSecondaryTransparency;
        bool m_bSceneDragged;
        bool m_bD3DReady;
        int MAX_ROWS;
        unsafe vertex* m_pQuad;
        unsafe ID3D11Buffer* m_pQuadBuffer;
        unsafe SimpleModel* m_pSimpleModel;
        unsafe FMECamera* m_pCamera;
        unsafe ImageCache* m_pIC;
        /// <summary>
        /// Current carousel state, an eFMEState value stored as uint, so comparisons cast the enum.
        /// </summary>
        uint m_nState;
        /// <summary>
        /// Together with m_eLastToViewReported, this is the last pair passed to vtptr; a new report
        /// is sent only when its pair would differ from this one.
        /// </summary>
        eVT m_eLastFromViewReported;
        eVT m_eLastToViewReported;
        /// <summary>
        /// Counts state changes made since the last report without notifying vtptr; a non-zero
        /// value means the last reported view may be stale.
        /// </summary>
        int m_iStateCheckpointCount;
        unsafe ModelIndex* m_nPrevIndex;
        unsafe ModelIndex* m_nNextIndex;
        uint WIDTH, HEIGHT, SETWIDTH, SETHEIGHT;
        uint m_nMaxRenderedVideos;
        float count;
        PictureCallback2 retptr;
        PositionCallback posptr;
        BitmapCallback bitptr;
        NearViewSelect selptr;
        ViewTransitionCallback vtptr;
        IntPtr dat;
        float g_fTesselationAmount;
        float m_fNVOpac;
        float m_fMaxOpac;
        uint NumActiveVideos;
        DXGI_FORMAT DSFormat;
        uint nQuality;
        int mouseposx, mouseposy;
        bool leftButtonDown;
        bool rightButtonDown;
        bool m_bResetContent;
        bool m_bResetTiming;
        int m_iRenderSpeed, m_iScrollSpeed;
        bool m_bInidividualRotation;
        int m_nMediaType;
        /// <summary>
        /// Row index chosen by SetGrabbedRow; it indexes m_fdisplacementFromCenter when only one
        /// row moves.
        /// </summary>
        int m_nGrabbedRow;
        uint curRow;
        unsafe VideoHandler* n_pVideoHandler;
        unsafe D3DXVECTOR3* m_FinalCameraEndPos, m_FinalCameraEndLook;
        unsafe int* n_pVideoHandles;
        int n_nCurHandle;
        bool SplitScreen;
        unsafe CameraLerpData* m_pCLD;
        int m_nPumpCounter;
        /// <summary>
        /// Per-row horizontal offset, indexed 0 to NUM_ROWS-1; ScrollLeft and ScrollRight shift
        /// entries by COL_DIST.
        /// </summary>
        unsafe float *m_fdisplacementFromCenter;
        float m_pPrevY;
        float m_pPrevZ;

        void ProcessFinalizing() {
            m_bShutdown = true;
            ShutdownThreads();
        }
        /// <summary>
        /// Negative HRESULTs are failures. Success and warning codes collapse to 0, and failures
        /// come back with their bits reinterpreted as uint, so -1 becomes 0xFFFFFFFF.
        /// </summary>
        public uint GetInitResult() {
            if (m_hrD3DInit >= 0) {
                return 0u;
            }
            return (uint)m_hrD3DInit;
        }

        /// <summary>
        /// Polls the rendering thread in 500 ms sleeps for up to 3000 ms (six sleeps) and leaves
        /// early once bRenderingThreadStarted goes false. If the flag is still true after that, the
        /// thread is aborted.
        /// </summary>
        public void ShutdownThreads() {
            uint waited = 0u;
            m_bShutdown = true;
            if (bRenderingThreadStarted) {
                // If othread is null the loop does not run and the abort is skipped, but the flag
                // is still cleared below.
                while (othread != null && waited < 3000u) {
                    NativeGlobals.Sleep(500u);
                    waited += 500u;
                    if (!bRenderingThreadStarted) {
                        break;
                    }
                }
            }
            if (bRenderingThreadStarted) {
                if (othread != null) {
                    othread.Abort();
                }
            }
            // Cleared on every path, so a second call skips both the wait and the abort.
            bRenderingThreadStarted = false;
        }
        /// <summary>
        /// Wraps the raw texture pointer in an IntPtr; no reference counting is done here.
        /// </summary>
        public unsafe IntPtr GetRenderTarget11() {
            return new IntPtr(m_pTexture2D11);
        }
        /// <summary>
        /// Copies six consecutive floats from the camera structure, at byte offsets 160 to 180 and
        /// four bytes apart, into the position fields and then the look fields. This depends on
        /// that native layout and on m_pCamera being non-null.
        /// </summary>
        public unsafe CameraInfo GetCameraPos() {
            CameraInfo ret = new CameraInfo();

            FMECamera* c = m_pCamera;
            ret.xpos = *(float*)((byte*)c + 160);
            ret.ypos = *(float*)((byte*)c + 164);
            ret.zpos = *(float*)((byte*)c + 168);
            ret.xlook = *(float*)((byte*)c + 172);
            ret.ylook = *(float*)((byte*)c + 176);
            ret.zlook = *(float*)((byte*)c + 180);
            return ret;
        }
        public bool GetRendered() {
            return m_bRendered;
        }
        public void SetRendered(bool rendered) {
            m_bRendered = rendered;
        }
        /// <summary>
        /// The new coordinates and the stored mouse position are both in scaled space, and their
        /// difference is divided by m_fSizePerc to return to unscaled pixels. Example: with
        /// m_fSizePerc 0.5, a stored x of 100 and a new x of 180, the scaled x is 90 and DragScene
        /// receives (100 - 90) / 0.5 = 20. The scene is dragged only while the left button is down
        /// and the state is Standby, ScrollingUp or ScrollingToDetails.
        /// </summary>
        public void Drag(uint x, uint y) {
            x = (uint)(m_fSizePerc * x);
            y = (uint)(m_fSizePerc * y);

            if (leftButtonDown) {
                switch ((eFMEState)m_nState) {
                    case eFMEState.Standby:
                    case eFMEState.ScrollingUp:
                    case eFMEState.ScrollingToDetails:
                        DragScene((int)((mouseposx - (int)x) / m_fSizePerc), (int)((mouseposy - (int)y) / m_fSizePerc));
                        break;
                }
            }
            // Stored even when no drag happens, so the next call measures its delta from here.
            mouseposx = (int)x;
            mouseposy = (int)y;
        }
        /// <summary>
        /// With anti-aliasing on, the sample count comes from CheckSamples; with it off, the count
        /// is 0. The size is then reapplied through Resize with SETWIDTH and SETHEIGHT, the same
        /// path ChangePercentSize uses.
        /// </summary>
        public void SetAA(bool AA) {
            m_bAntiAlias = AA;

            if (AA == true) {
                NativeGlobals.numsamples = (int)CheckSamples();
            } else {
                NativeGlobals.numsamples = 0;
            }
            Resize(SETWIDTH, SETHEIGHT);
        }
        /// <summary>
        /// Bit mask with one flag per bit: 1 wireframe, 2 tessellation, 4 reflections, 8 lighting,
        /// 16 transparency. Every flag is rewritten on each call and higher bits are ignored.
        /// GetRenderState rebuilds the same mask, so 29 (16+8+4+1) round-trips while 37 comes back
        /// as 5.
        /// </summary>
        public void SetRenderState(uint renderstate) {
            if ((renderstate & 1u) != 0){
                m_bWireframe = true;
            } else {
                m_bWireframe = false;
            }

            if ((renderstate & 2u) != 0) {
                m_bTesselationEnabled = true;
            } else {
                m_bTesselationEnabled = false;
            }

            if ((renderstate & 4u) != 0) {
                m_bReflections = true;
            } else {
                m_bReflections = false;
            }

            if ((renderstate & 8u) != 0) {
                m_bLighting = true;
            } else {
                m_bLighting = false;
            }

            if ((renderstate & 16u) != 0) {
                m_bTransparency = true;
            } else {
                m_bTransparency = false;
            }
        }

        /// <summary>
        /// Same bit layout as SetRenderState, applied to the secondary flag set that
        /// GetSecondaryRenderState reads back.
        /// </summary>
        public void SetSecondaryRenderState(uint renderstate) {
            if ((renderstate & 1u) != 0) {
                m_bSecondaryWireframe = true;
            } else {
                m_bSecondaryWireframe = false;
            }

            if ((renderstate & 2u) != 0) {
                m_bSecondaryTesselationEnabled = true;
            } else {
                m_bSecondaryTesselationEnabled = false;
            }

            if ((renderstate & 4u) != 0) {
                m_bSecondaryReflections = true;
            } else {
                m_bSecondaryReflections = false;
            }

            if ((renderstate & 8u) != 0) {
                m_bSecondaryLighting = true;
            } else {
                m_bSecondaryLighting = false;
            }

            if ((renderstate & 16u) != 0) {
                m_bSecondaryTransparency = true;
            } else {
                m_bSecondaryTransparency = false;
            }
        }
        public uint GetSecondaryRenderState() {
            return
                (m_bSecondaryWireframe ? 1u : 0u) |
                (m_bSecondaryTesselationEnabled ? 2u : 0u) |
                (m_bSecondaryReflections ? 4u : 0u) |
                (m_bSecondaryLighting ? 8u : 0u) |
                (m_bSecondaryTransparency ? 16u : 0u);
        }

        public uint GetRenderState(){
            return
                (m_bWireframe ? 1u : 0u) |
                (m_bTesselationEnabled ? 2u : 0u) |
                (m_bReflections ? 4u : 0u) |
                (m_bLighting ? 8u : 0u) |
                (m_bTransparency ? 16u : 0u);
        }
        public void SetRender() {
            ShouldRun = true;
        }
        public void ToggleSplitScreen() {
            SplitScreen = !SplitScreen;
        }
        /// <summary>
        /// Only records the scaled position; unlike Drag, it never moves the scene.
        /// </summary>
        public void MouseMove(uint x, uint y){
            mouseposx = (int)(uint)(m_fSizePerc * x);
            mouseposy = (int)(uint)(m_fSizePerc * y);
        }
        public void HandleViewTransition(eVT eNewView) {
        }
        /// <summary>
        /// Sends GetControlLocation's result to selptr, the same notification StateCheckpoint and
        /// ChangeState send on entering ScrollingToDetails.
        /// </summary>
        public void HandleNewItemSelected() {
            ControlLocationInfo item = GetControlLocation();
            selptr.Invoke(item);
        }
        /// <summary>
        /// Flushes state changes made with reporting off, and runs only when asked to report and at
        /// least one such change was counted. The current state is mapped to a view, with unlisted
        /// states mapping to Unknown. vtptr is then called with the last reported target and that
        /// view, unless that exact pair was the last report. The counter is reset even when nothing
        /// is reported.
        /// </summary>
        public void StateCheckpoint(bool bReportChanges) {
            eVT newView;
            eVT lastToView;
            ControlLocationInfo item;

            if (bReportChanges && m_iStateCheckpointCount != 0) {
                lastToView = m_eLastToViewReported;
                newView = eVT.Unknown;

                switch ((eFMEState)m_nState) {
                    case eFMEState.Standby:
                        newView = eVT.MainMenu;
                        break;
                    case eFMEState.IntoCarousel:
                    case eFMEState.InitializeScrollUp:
                    case eFMEState.ScrollingUp:
                    case eFMEState.InitializeScrollDown:
                    case eFMEState.ScrollingDown:
                    case eFMEState.Scrolling:
                        newView = eVT.CarouselView;
                        break;
                    case eFMEState.ScrollingToDetails:
                        newView = eVT.SearchView;
                        break;
                    case eFMEState.WindingDetailsUp:
                    case eFMEState.WindingDetailsDown:
                    case eFMEState.ScrollingDetailsVertically:
                    case eFMEState.WindingDetailsBackUp:
                        newView = eVT.DetailsView;
                        break;
                }

                if (m_eLastFromViewReported != lastToView || lastToView != newView) {
                    vtptr.Invoke((uint)lastToView, (uint)newView);
                    m_eLastFromViewReported = lastToView;
                    m_eLastToViewReported = newView;

                    // The selection is sent after the view report, and only when a view change was
                    // actually reported.
                    if (m_nState == (uint)eFMEState.ScrollingToDetails) {
                        item = GetControlLocation();
                        selptr.Invoke(item);
                    }
                }

                m_iStateCheckpointCount = 0;
            }
        }
        /// <summary>
        /// Calling with the current state does nothing and leaves
        /// the counter alone.
        /// </summary>
        public void ChangeState(eFMEState NewState, bool bReportChanges) {
            // Without reporting, the new state is stored and m_iStateCheckpointCount grows, so
            // listeners are not told. With reporting, such pending changes are flushed first: if
            // the state being left maps to a different view than the new state, vtptr is told
            // about reaching the old view, then about moving on to the new one. Example: after a
            // report of MainMenu→CarouselView and a quiet change to WindingDetailsUp,
            // ChangeState(Standby, true) sends CarouselView→DetailsView and then
            // DetailsView→MainMenu.
            eVT oldView;
            eVT newView;
            eVT lastToView;

            uint oldState;

            oldState = m_nState;
            if (oldState != (uint)NewState) {
                if (bReportChanges) {
                    lastToView = m_eLastToViewReported;
                    newView = eVT.Unknown;

                    switch (NewState) {
                        case eFMEState.Standby:
                            newView = eVT.MainMenu;
                            break;
                        case eFMEState.IntoCarousel:
                        case eFMEState.InitializeScrollUp:
                        case eFMEState.ScrollingUp:
                        case eFMEState.InitializeScrollDown:
                        case eFMEState.ScrollingDown:
                        case eFMEState.Scrolling:
                            newView = eVT.CarouselView;
                            break;
                        case eFMEState.ScrollingToDetails:
                            newView = eVT.SearchView;
                            break;
                        case eFMEState.WindingDetailsUp:
                        case eFMEState.WindingDetailsDown:
                        case eFMEState.ScrollingDetailsVertically:
                        case eFMEState.WindingDetailsBackUp:
                            newView = eVT.DetailsView;
                            break;
                    }

                    if (m_iStateCheckpointCount != 0) {
                        oldView = eVT.Unknown;

                        switch ((eFMEState)oldState) {
                            case eFMEState.Standby:
                                oldView = eVT.MainMenu;
                                break;
                            case eFMEState.IntoCarousel:
                            case eFMEState.InitializeScrollUp:
                            case eFMEState.ScrollingUp:
                            case eFMEState.InitializeScrollDown:
                            case eFMEState.ScrollingDown:
                            case eFMEState.Scrolling:
                                oldView = eVT.CarouselView;
                                break;
                            case eFMEState.ScrollingToDetails:
                                oldView = eVT.SearchView;
                                break;
                            case eFMEState.WindingDetailsUp:
                            case eFMEState.WindingDetailsDown:
                            case eFMEState.ScrollingDetailsVertically:
                            case eFMEState.WindingDetailsBackUp:
                                oldView = eVT.DetailsView;
                                break;
                        }

                        // When the old and new views match, the intermediate report is skipped and
                        // the final report below covers the move.
                        if (oldView != newView) {
                            vtptr.Invoke((uint)lastToView, (uint)oldView);
                            m_eLastToViewReported = oldView;
                            lastToView = oldView;
                        }
                    }

                    // The counter is reset and the state stored before the callback, so a vtptr
                    // handler that calls GetCarouselState sees the new state.
                    m_iStateCheckpointCount = 0;
                    m_nState = (uint)NewState;
                    // Skipped only when the last report was already lastToView→newView. Example:
                    // after MainMenu→CarouselView, a move between two carousel states reports
                    // CarouselView→CarouselView once, and a further such move is then suppressed.
                    if (m_eLastFromViewReported != lastToView || m_eLastToViewReported != newView) {
                        vtptr.Invoke((uint)lastToView, (uint)newView);
                        m_eLastFromViewReported = lastToView;
                        m_eLastToViewReported = newView;

                        if (NewState == eFMEState.ScrollingToDetails) {
                            ControlLocationInfo item = GetControlLocation();
                            selptr.Invoke(item);
                        }
                    }
                } else {
                    // A quiet change is only counted here, so a later reporting call knows the
                    // reported view may be stale.
                    m_iStateCheckpointCount++;
                    m_nState = (uint)NewState;
                }
            }
        }
        public uint GetNumRows() {
            return NUM_ROWS;
        }
        public int GetCarouselState() {
            return (int)m_nState;
        }
        /// <summary>
        /// Hit-tests only in Standby and when both the picture and arms graph pointers are set;
        /// otherwise it returns false. The coordinates are scaled like other mouse input, and a
        /// result of 0xFFFFFFFF from GetPictureIfOnPicture means no picture was under the point.
        /// </summary>
        public unsafe bool StartScrolledItem(int x, int y) {
            uint slot;

            SimpleSceneGraph* pCurrentGraph = m_pPictureGraph;
            bool ret = false;
            if (pCurrentGraph != null && m_pArmsGraphs != null && m_nState == (uint)eFMEState.Standby) {
                x = (int)(m_fSizePerc * x);
                y = (int)(m_fSizePerc * y);

                slot = NativeGlobals.GetPictureIfOnPicture(pCurrentGraph, m_pCamera, (uint)x, (uint)y, WIDTH, HEIGHT);
                if (slot != 0xFFFFFFFF) {
                    ret = StartScrolledItemAtPos(slot);
                }
                return ret;
            }
            return false;
        }
        public void ResetRenderTime() {
            m_bResetTiming = true;
        }
        /// <summary>
        /// Read-and-clear: the first call after ResetRenderTime returns true, and later calls
        /// return false until the flag is set again.
        /// </summary>
        public bool CheckRenderReset() {
            bool ret;

            ret = m_bResetTiming;
            m_bResetTiming = false;
            return ret;
        }
        public int GetRenderSpeed() {
            return m_iRenderSpeed;
        }
        /// <summary>
        /// Subtracting 1 and comparing unsigned accepts exactly 1 to 9999, because 0 wraps to
        /// 0xFFFFFFFF and negatives also wrap high. Out-of-range values leave the speed unchanged.
        /// </summary>
        public void SetRenderSpeed(int iSpeed) {
            if ((uint)(iSpeed - 1) <= 9998u) {
                m_iRenderSpeed = iSpeed;
            }
        }
        /// <summary>
        /// Uses the same 1 to 9999 range as SetRenderSpeed, but an out-of-range value resets the
        /// speed to 100 instead of being ignored. Passing the current value changes nothing.
        /// </summary>
        public void SetScrollSpeed(int iSpeed){
            if (m_iScrollSpeed != iSpeed) {
                if ((uint)(iSpeed - 1) <= 9998u) {
                    m_iScrollSpeed = iSpeed;
                } else {
                    m_iScrollSpeed = 100;
                }
            }
        }
        public int GetScrollSpeed() {
            return m_iScrollSpeed;
        }
        public unsafe void PauseAll() {
            NativeGlobals.PauseVideos(n_pVideoHandler);
        }
        /// <summary>
        /// Acts only in Standby or WindingDetailsBackUp; switching the mode off also calls
        /// ResetRotation.
        /// </summary>
        public void ToggleIndividualRotation(){
            if (m_nState == (uint)eFMEState.Standby || m_nState == (uint)eFMEState.WindingDetailsBackUp) {
                if (!m_bInidividualRotation) {
                    m_bInidividualRotation = true;
                } else {
                    m_bInidividualRotation = false;
                    ResetRotation();
                }
            }
        }
        public void ChangePercentSize(float size) {
            m_fSizePerc = size;
            Resize(SETWIDTH, SETHEIGHT);
        }
        /// <summary>
        /// Moves rows left by one column distance, then updates the carousel state and reports the
        /// view change. All rows move together unless individual rotation is on or the state is
        /// ScrollingToDetails or Scrolling; in those cases only the row chosen by SetGrabbedRow
        /// moves.
        /// </summary>
        public unsafe void ScrollLeft(uint x, uint y) {
            SetGrabbedRow(x, y);
            if (!m_bInidividualRotation && m_nState != (uint)eFMEState.ScrollingToDetails && m_nState != (uint)eFMEState.Scrolling) {
                for (uint i = 0u; i < NUM_ROWS; i += 1u) {
                    m_fdisplacementFromCenter[i] -= COL_DIST;
                }
            } else {
                m_fdisplacementFromCenter[m_nGrabbedRow] -= COL_DIST;
            }

            // WindingDetailsBackUp and Scrolling keep their state. ScrollingToDetails becomes
            // Scrolling and is reported as reaching CarouselView, after first reporting SearchView
            // if quiet changes are pending.
            eFMEState state = (eFMEState)m_nState;
            switch (state)
            {
            case eFMEState.WindingDetailsBackUp:
            case eFMEState.Scrolling:
                return;
            case eFMEState.ScrollingToDetails:
                eVT lastSearchView = m_eLastToViewReported;
                if (m_iStateCheckpointCount != 0)
                {
                    vtptr.Invoke((uint)lastSearchView, (uint)eVT.SearchView);
                    m_eLastToViewReported = eVT.SearchView;
                    lastSearchView = eVT.SearchView;
                }
                m_iStateCheckpointCount = 0;
                m_nState = (uint)eFMEState.Scrolling;

                if (m_eLastFromViewReported != lastSearchView || m_eLastToViewReported != eVT.CarouselView)
                {
                    vtptr.Invoke((uint)lastSearchView, (uint)eVT.CarouselView);
                    m_eLastFromViewReported = lastSearchView;
                    m_eLastToViewReported = eVT.CarouselView;
                }
                return;
            }

            // Any other state becomes WindingDetailsBackUp and is reported as DetailsView. Pending
            // quiet changes are first flushed as a report of the current view, except in
            // WindingDetailsUp, WindingDetailsDown and ScrollingDetailsVertically, which send
            // nothing here; unlisted states report Unknown. Unlike ChangeState, this flush is sent
            // even when the current view equals the target view.
            eVT lastToView = m_eLastToViewReported;
            if (m_iStateCheckpointCount != 0)
            {
                eVT currentView = eVT.Unknown;
                bool report = true;
                switch (state)
                {
                case eFMEState.Standby:
                    currentView = eVT.MainMenu;
                    break;
                case eFMEState.IntoCarousel:
                case eFMEState.InitializeScrollUp:
                case eFMEState.ScrollingUp:
                case eFMEState.InitializeScrollDown:
                case eFMEState.ScrollingDown:
                    currentView = eVT.CarouselView;
                    break;
                case eFMEState.WindingDetailsUp:
                case eFMEState.WindingDetailsDown:
                case eFMEState.ScrollingDetailsVertically:
                    report = false;
                    break;
                }
                if (report)
                {
                    vtptr.Invoke((uint)lastToView, (uint)currentView);
                    m_eLastToViewReported = currentView;
                    lastToView = currentView;
                }
            }
            m_iStateCheckpointCount = 0;

            m_nState = (uint)eFMEState.WindingDetailsBackUp;
            if (m_eLastFromViewReported != lastToView || m_eLastToViewReported != eVT.DetailsView)
            {
                vtptr.Invoke((uint)lastToView, (uint)eVT.DetailsView);
                m_eLastFromViewReported = lastToView;
                m_eLastToViewReported = eVT.DetailsView;
            }
        }
        /// <summary>
        /// Mirror of ScrollLeft that adds COL_DIST instead of subtracting it; the state changes and
        /// view reports are the same.
        /// </summary>
        public unsafe void ScrollRight(uint x, uint y) {
            SetGrabbedRow(x, y);
            if (!m_bInidividualRotation && m_nState != (uint)eFMEState.ScrollingToDetails && m_nState != (uint)eFMEState.Scrolling) {
                for (uint i = 0u; i < NUM_ROWS; i += 1u) {
                    m_fdisplacementFromCenter[i] += COL_DIST;
                }
            } else {
                m_fdisplacementFromCenter[m_nGrabbedRow] += COL_DIST;
            }

            eFMEState state = (eFMEState)m_nState;
            switch (state)
            {
            case eFMEState.WindingDetailsBackUp:
            case eFMEState.Scrolling:
                return;
            case eFMEState.ScrollingToDetails:
                eVT lastSearchView = m_eLastToViewReported;
                if (m_iStateCheckpointCount != 0)
                {
                    vtptr.Invoke((uint)lastSearchView, (uint)eVT.SearchView);
                    m_eLastToViewReported = eVT.SearchView;
                    lastSearchView = eVT.SearchView;
                }
                m_iStateCheckpointCount = 0;
                m_nState = (uint)eFMEState.Scrolling;

                if (m_eLastFromViewReported != lastSearchView || m_eLastToViewReported != eVT.CarouselView)
                {
                    vtptr.Invoke((uint)lastSearchView, (uint)eVT.CarouselView);
                    m_eLastFromViewReported = lastSearchView;
                    m_eLastToViewReported = eVT.CarouselView;
                }
                return;
            }

            eVT lastToView = m_eLastToViewReported;
            if (m_iStateCheckpointCount != 0)
            {
                eVT currentView = eVT.Unknown;
                bool report = true;
                switch (state)
                {
                case eFMEState.Standby:
                    currentView = eVT.MainMenu;
                    break;
                case eFMEState.IntoCarousel:
                case eFMEState.InitializeScrollUp:
                case eFMEState.ScrollingUp:
                case eFMEState.InitializeScrollDown:
                case eFMEState.ScrollingDown:
                    currentView = eVT.CarouselView;
                    break;
                case eFMEState.WindingDetailsUp:
                case eFMEState.WindingDetailsDown:
                case eFMEState.ScrollingDetailsVertically:
                    report = false;
                    break;
                }
                if (report)
                {
                    vtptr.Invoke((uint)lastToView, (uint)currentView);
                    m_eLastToViewReported = currentView;
                    lastToView = currentView;
                }
            }
            m_iStateCheckpointCount = 0;

            m_nState = (uint)eFMEState.WindingDetailsBackUp;
            if (m_eLastFromViewReported != lastToView || m_eLastToViewReported != eVT.DetailsView)
            {
                vtptr.Invoke((uint)lastToView, (uint)eVT.DetailsView);
                m_eLastFromViewReported = lastToView;
                m_eLastToViewReported = eVT.DetailsView;
            }
        }
        public bool D3DValid() {
            return m_bD3DReady;
        }
        public void SetMaxOpacity(float opac) {
            m_fMaxOpac = opac;
        }

        public void DumpScene() {
        }
        /// <summary>
        /// Scales the near-view distance against a 1280-pixel reference width. The distance
        /// WIDTH/1280 × max is clamped to 70–118 (108–150 for music), then multiplied by 1280/WIDTH
        /// when the window is narrower than 1280. Example: WIDTH 640 gives 59, clamped to 70, times
        /// 2 = 140; WIDTH 1920 gives 177, clamped to 118, times 1 = 118. At 1280 or wider the
        /// result is always the maximum.
        /// </summary>
        float GetNearViewDistance(bool isMusic) {
            float minDistance = 70f;
            float maxDistance = 118f;

            if (isMusic == true) {
                minDistance = 108f;
                maxDistance = 150f;
            }

            // 0.00078125 = 1/1280
            float distance = (float)((double)WIDTH * 0.00078125 * maxDistance);

            if (distance > maxDistance) {
                distance = maxDistance;
            } else if (distance < minDistance) {
                distance = minDistance;
            }
            double scale;
            double ratio = 1280d / (double)WIDTH;
            if (ratio > 1d) {
                scale = ratio;
            } else {
                scale = 1d;
            }

            return (float)scale * distance;
        }

        /// <summary>
        /// Explicit disposal releases the scene resources. The finalizer path only stops the
        /// rendering thread through ProcessFinalizing and does not call ReleaseScene.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                ReleaseScene();
            } else {
                ProcessFinalizing();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~D3D10TestScene() {
            Dispose(false);
        }
    }
}
