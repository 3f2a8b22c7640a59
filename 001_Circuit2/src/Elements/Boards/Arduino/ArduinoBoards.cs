/*
 * Declares six Arduino board element types. Each is an EagleBoard subclass with an empty
 * constructor, so all of its setup is inherited. Their display names exist only in BoardsLibrary,
 * which pairs name and type by factory rather than by class name. For example, "Arduino Zero"
 * creates DueV02g, "Arduino Nano 33 IoT" creates Nano33bleV20 and "Arduino Nano 33 Ble" creates
 * Nanov33. Renaming either side must keep the pair intact.
 */
namespace Circuit2.Elements.Boards.Arduino
{
    public class DueV02g : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DueV02g()
        {
        }
    }

    public class Mega2560Rev3e : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Mega2560Rev3e()
        {
        }
    }

    public class Nano33bleV20 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Nano33bleV20()
        {
        }
    }

    public class Nanov33 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Nanov33()
        {
        }
    }

    public class UnoRevgMu : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UnoRevgMu()
        {
        }
    }

    public class UnoThRev3e : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UnoThRev3e()
        {
        }
    }
}
