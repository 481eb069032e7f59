// Stand-in for the native half of the scene: the Direct3D 11 device and renderer, the scene
// graphs, the camera and the video player. It is not a renderer: it keeps the few values the
// managed code reads (feature level, render-target size and samples, frames drawn, grid picking,
// camera position, paused flag) so that the scene and SystemCaps run without Windows or a GPU.
using System;
using System.Runtime.InteropServices;
using System.Threading;

public struct ID3D11Device { }
public struct ID3D11DeviceContext { }
public struct ID3D11BlendState { }
public struct ID3D11Buffer { }
public struct ID3D11RenderTargetView { }
public struct ID3D11ShaderResourceView { }
public struct ID3D11DepthStencilView { }
public struct ID3D11DepthStencilState { }
public struct ID3D11SamplerState { }
public struct ID3D11RasterizerState { }
public struct ID3D11InputLayout { }
public struct SimpleShaderType { }
public struct SimpleModel { }
public struct ImageCache { }
public struct ModelIndex { }
public struct CameraLerpData { }
public struct vertex { }

public enum D3D_FEATURE_LEVEL {
    D3D_FEATURE_LEVEL_9_1 = 0x9100,
    D3D_FEATURE_LEVEL_9_2 = 0x9200,
    D3D_FEATURE_LEVEL_9_3 = 0x9300,
    D3D_FEATURE_LEVEL_10_0 = 0xA000,
    D3D_FEATURE_LEVEL_10_1 = 0xA100,
    D3D_FEATURE_LEVEL_11_0 = 0xB000
}

public enum DXGI_FORMAT {
    DXGI_FORMAT_R8G8B8A8_UNORM = 28
}

public struct D3DXVECTOR3 {
    public float x, y, z;
}

[StructLayout(LayoutKind.Explicit, Size = 184)]
public struct FMECamera {
    [FieldOffset(160)] public D3DXVECTOR3 Position;
    [FieldOffset(172)] public D3DXVECTOR3 LookAt;
}

public struct ID3D11Texture2D {
    public uint Width, Height, SampleCount, FramesDrawn;
}

public struct SimpleSceneGraph {
    public uint Rows, Columns;
}

public struct VideoHandler {
    public bool Paused;
}

public static unsafe class NativeGlobals {
    /// <summary>E_FAIL, the result before any device exists.</summary>
    public const int DefaultD3DResult = unchecked((int)0x80004005);

    public static D3D_FEATURE_LEVEL FeatureLevel;

    /// <summary>Multisample count for new render targets; 0 means 1.</summary>
    public static int numsamples;

    /// <summary>
    /// The stand-in adapter's level is read from D3D10SCENE_FEATURE_LEVEL (11_0 when unset);
    /// "none" or an unknown value fails with E_FAIL.
    /// </summary>
    public static int CreateD3DDevice() {
        switch (Environment.GetEnvironmentVariable("D3D10SCENE_FEATURE_LEVEL") ?? "11_0") {
            case "11_0": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_11_0; break;
            case "10_1": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_1; break;
            case "10_0": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_0; break;
            case "9_3": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_3; break;
            case "9_2": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_2; break;
            case "9_1": FeatureLevel = D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_1; break;
            default: return DefaultD3DResult;
        }
        return 0;
    }

    /// <summary>The stand-in device holds nothing to free.</summary>
    public static void ReleaseD3DDevice() {
    }

    public static void CheckMultisampleQualityLevels(DXGI_FORMAT format, uint sampleCount, out uint qualityLevels) {
        bool supported = sampleCount == 1u
            || (sampleCount <= 4u && FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_1)
            || (sampleCount <= 8u && FeatureLevel >= D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_11_0);
        qualityLevels = supported ? 1u : 0u;
    }

    /// <summary>Released with Free.</summary>
    public static ID3D11Texture2D* CreateTexture2D(uint width, uint height, int samples) {
        ID3D11Texture2D* texture = (ID3D11Texture2D*)Alloc(sizeof(ID3D11Texture2D));
        texture->Width = width;
        texture->Height = height;
        texture->SampleCount = samples == 0 ? 1u : (uint)samples;
        return texture;
    }

    public static void DrawScene(ID3D11Texture2D* target) {
        target->FramesDrawn++;
    }

    /// <summary>
    /// The graph's rows x columns pictures fill the width x height target as a grid. Returns
    /// row * columns + column of the cell under (x, y), 0xFFFFFFFF outside the target.
    /// </summary>
    public static uint GetPictureIfOnPicture(SimpleSceneGraph* graph, FMECamera* camera, uint x, uint y, uint width, uint height) {
        if (x >= width || y >= height) {
            return 0xFFFFFFFF;
        }
        return y * graph->Rows / height * graph->Columns + x * graph->Columns / width;
    }

    public static void PauseVideos(VideoHandler* handler) {
        handler->Paused = true;
    }

    public static void Sleep(uint ms) {
        Thread.Sleep((int)ms);
    }

    /// <summary>Zeroed native memory, freed with Free.</summary>
    public static void* Alloc(int bytes) {
        byte* p = (byte*)Marshal.AllocHGlobal(bytes);
        for (int i = 0; i < bytes; i++) {
            p[i] = 0;
        }
        return p;
    }

    public static void Free(void* p) {
        Marshal.FreeHGlobal((IntPtr)p);
    }
}
