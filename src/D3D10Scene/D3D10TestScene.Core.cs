using System;

namespace D3D10Scene {
    public partial class D3D10TestScene {
        /// <summary>
        /// Held by the render thread while it draws and by Resize while it swaps the render target.
        /// </summary>
        readonly object m_RenderLock = new object();

        public unsafe D3D10TestScene(uint width, uint height, NearViewSelect selectCallback, ViewTransitionCallback transitionCallback) {
            selptr = selectCallback;
            vtptr = transitionCallback;
            NUM_ROWS = 4u;
            NUM_COLS = 8u;
            COL_DIST = 16f;
            START_HEIGHT = 20f;
            START_DIST = 100;
            m_fSizePerc = 1f;
            m_iScrollSpeed = 100;
            m_iRenderSpeed = 100;
            m_fMaxOpac = 1f;

            m_fdisplacementFromCenter = (float*)NativeGlobals.Alloc(sizeof(float) * (int)NUM_ROWS);
            m_pCamera = (FMECamera*)NativeGlobals.Alloc(sizeof(FMECamera));
            m_pCamera->Position.y = START_HEIGHT;
            m_pCamera->Position.z = -START_DIST;
            m_pCamera->LookAt.y = START_HEIGHT;
            m_pPictureGraph = NewGraph(NUM_ROWS, NUM_COLS);
            m_pArmsGraphs = (SimpleSceneGraph**)NativeGlobals.Alloc(sizeof(SimpleSceneGraph*) * (int)NUM_ROWS);
            for (uint i = 0u; i < NUM_ROWS; i += 1u) {
                m_pArmsGraphs[i] = NewGraph(1u, NUM_COLS);
            }
            n_pVideoHandler = (VideoHandler*)NativeGlobals.Alloc(sizeof(VideoHandler));

            m_hrD3DInit = NativeGlobals.CreateD3DDevice();
            if (m_hrD3DInit >= 0) {
                m_Level = NativeGlobals.FeatureLevel;
                m_bD3DReady = true;
            }
            Resize(width, height);

            if (m_bD3DReady) {
                othread = new System.Threading.Thread(RenderLoop);
                othread.IsBackground = true;
                bRenderingThreadStarted = true;
                othread.Start();
            }
        }

        static unsafe SimpleSceneGraph* NewGraph(uint rows, uint columns) {
            SimpleSceneGraph* graph = (SimpleSceneGraph*)NativeGlobals.Alloc(sizeof(SimpleSceneGraph));
            graph->Rows = rows;
            graph->Columns = columns;
            return graph;
        }

        unsafe void RenderLoop() {
            while (!m_bShutdown) {
                if (ShouldRun) {
                    ShouldRun = false;
                    lock (m_RenderLock) {
                        NativeGlobals.DrawScene(m_pTexture2D11);
                    }
                    m_bRendered = true;
                } else {
                    NativeGlobals.Sleep(1u);
                }
            }
            bRenderingThreadStarted = false;
        }

        /// <summary>
        /// Takes the host's size; the render target is that size times m_fSizePerc.
        /// </summary>
        public unsafe void Resize(uint width, uint height) {
            SETWIDTH = width;
            SETHEIGHT = height;
            WIDTH = (uint)(width * m_fSizePerc);
            HEIGHT = (uint)(height * m_fSizePerc);
            if (m_bD3DReady) {
                lock (m_RenderLock) {
                    ID3D11Texture2D* old = m_pTexture2D11;
                    m_pTexture2D11 = NativeGlobals.CreateTexture2D(WIDTH, HEIGHT, NativeGlobals.numsamples);
                    NativeGlobals.Free(old);
                }
            }
        }

        /// <summary>
        /// The highest of 8, 4 and 2 samples with quality levels for the back-buffer format, else 1.
        /// </summary>
        uint CheckSamples() {
            foreach (uint samples in new uint[] { 8u, 4u, 2u }) {
                NativeGlobals.CheckMultisampleQualityLevels(DXGI_FORMAT.DXGI_FORMAT_R8G8B8A8_UNORM, samples, out nQuality);
                if (nQuality > 0u) {
                    return samples;
                }
            }
            return 1u;
        }

        /// <summary>
        /// Dragging the host's whole width pans NUM_COLS * COL_DIST world units; y uses the same
        /// scale, with the host's y axis pointing down.
        /// </summary>
        unsafe void DragScene(int dx, int dy) {
            float scale = NUM_COLS * COL_DIST / SETWIDTH;
            m_pCamera->Position.x += dx * scale;
            m_pCamera->LookAt.x += dx * scale;
            m_pCamera->Position.y -= dy * scale;
            m_pCamera->LookAt.y -= dy * scale;
        }

        public void SetLeftButtonDown(bool down) {
            leftButtonDown = down;
        }

        /// <summary>
        /// Rows are horizontal bands of the render target, row 0 on top.
        /// </summary>
        void SetGrabbedRow(uint x, uint y) {
            uint row = (uint)(m_fSizePerc * y) * NUM_ROWS / HEIGHT;
            m_nGrabbedRow = (int)Math.Min(row, NUM_ROWS - 1u);
        }

        unsafe void ResetRotation() {
            for (uint i = 0u; i < NUM_ROWS; i += 1u) {
                m_fdisplacementFromCenter[i] = 0f;
            }
        }

        /// <summary>
        /// The selected item is the one at the centre of row curRow; the rectangle is in host units.
        /// </summary>
        unsafe ControlLocationInfo GetControlLocation() {
            ControlLocationInfo item = new ControlLocationInfo();
            float displacement = m_fdisplacementFromCenter[curRow];
            int column = (int)Math.Round(-displacement / COL_DIST) % (int)NUM_COLS;
            if (column < 0) {
                column += (int)NUM_COLS;
            }
            item.row = curRow;
            item.column = (uint)column;
            item.foundColumn = true;
            item.selectedIndex = (int)(curRow * NUM_COLS + item.column);
            item.mediaLocation = displacement;
            item.width = SETWIDTH / (float)NUM_COLS;
            item.height = SETHEIGHT / (float)NUM_ROWS;
            item.xpos = (SETWIDTH - item.width) / 2f;
            item.ypos = curRow * item.height;
            return item;
        }

        /// <summary>
        /// slot is row * NUM_COLS + column, as picking returns it. The item is brought to the centre
        /// of its row and the scene moves to the search view.
        /// </summary>
        unsafe bool StartScrolledItemAtPos(uint slot) {
            if (slot >= NUM_ROWS * NUM_COLS) {
                return false;
            }
            curRow = slot / NUM_COLS;
            m_fdisplacementFromCenter[curRow] = -(float)(slot % NUM_COLS) * COL_DIST;
            ChangeState(eFMEState.ScrollingToDetails, true);
            return true;
        }

        /// <summary>
        /// Stops the render thread and frees the native objects; a second call does nothing.
        /// </summary>
        unsafe void ReleaseScene() {
            ShutdownThreads();
            NativeGlobals.Free(m_pTexture2D11);
            m_pTexture2D11 = null;
            NativeGlobals.Free(m_pPictureGraph);
            m_pPictureGraph = null;
            if (m_pArmsGraphs != null) {
                for (uint i = 0u; i < NUM_ROWS; i += 1u) {
                    NativeGlobals.Free(m_pArmsGraphs[i]);
                }
                NativeGlobals.Free(m_pArmsGraphs);
                m_pArmsGraphs = null;
            }
            NativeGlobals.Free(m_pCamera);
            m_pCamera = null;
            NativeGlobals.Free(m_fdisplacementFromCenter);
            m_fdisplacementFromCenter = null;
            NativeGlobals.Free(n_pVideoHandler);
            n_pVideoHandler = null;
            if (m_bD3DReady) {
                NativeGlobals.ReleaseD3DDevice();
                m_bD3DReady = false;
            }
        }
    }
}
