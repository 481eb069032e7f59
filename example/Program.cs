using System;
using System.Threading;
using D3D10Scene;
using SysUtil;

// A host program: drives a scene through its public methods, on the native stand-in in stubs/.
static unsafe class Program {
    static void Main() {
        using (SystemCaps caps = new SystemCaps()) {
            Console.WriteLine("Direct3D level: " + caps.GetDXLevel());
            caps.ReleaseD3D();
        }

        using (D3D10TestScene scene = new D3D10TestScene(1280u, 720u,
                item => Console.WriteLine("selected: row {0}, column {1}, index {2}", item.row, item.column, item.selectedIndex),
                (from, to) => Console.WriteLine("view: {0} -> {1}", (eVT)from, (eVT)to))) {
            Console.WriteLine("init result: 0x{0:X8}, Direct3D ready: {1}", scene.GetInitResult(), scene.D3DValid());

            scene.SetRender();
            Console.WriteLine("frame rendered: " + SpinWait.SpinUntil(scene.GetRendered, 5000));

            scene.SetLeftButtonDown(true);
            scene.MouseMove(100u, 100u);
            scene.Drag(140u, 120u);
            scene.SetLeftButtonDown(false);
            CameraInfo camera = scene.GetCameraPos();
            Console.WriteLine("camera at ({0}, {1}, {2}) looking at ({3}, {4}, {5})",
                camera.XPos, camera.YPos, camera.ZPos, camera.XLook, camera.YLook, camera.ZLook);

            Console.WriteLine("picked: " + scene.StartScrolledItem(880, 450));
            scene.ScrollLeft(880u, 450u);

            scene.SetAA(true);
            ID3D11Texture2D* target = (ID3D11Texture2D*)scene.GetRenderTarget11();
            Console.WriteLine("render target: {0}x{1}, {2} samples", target->Width, target->Height, target->SampleCount);

            scene.PauseAll();
            Console.WriteLine("videos paused");
        }
        Console.WriteLine("scene disposed");
    }
}
