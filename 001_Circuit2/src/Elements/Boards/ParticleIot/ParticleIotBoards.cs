/*
 * Declares thirty-six ParticleIot board element types. Each is an EagleBoard subclass with an
 * empty constructor, so everything an instance has comes from EagleBoard's own construction.
 * BoardsLibrary lists every one of them exactly once in the Boards category, using the class name
 * itself as the display text, and creates a new instance per request through a parameterless
 * factory. Adding a board here therefore takes both a new subclass and a matching library entry; a
 * class without an entry is not offered by BoardsLibrary.Boards.
 */
namespace Circuit2.Elements.Boards.ParticleIot
{
    public class Adapterboardv02 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Adapterboardv02()
        {
        }
    }

    public class AssetTrackerV003 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AssetTrackerV003()
        {
        }
    }

    public class Autofeatherdoubler : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Autofeatherdoubler()
        {
        }
    }

    public class Autofeatherpower2 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Autofeatherpower2()
        {
        }
    }

    public class Autofeatherpower3 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Autofeatherpower3()
        {
        }
    }

    public class Core : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Core()
        {
        }
    }

    public class ElectronPowerBq24298 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ElectronPowerBq24298()
        {
        }
    }

    public class ElectronPowerMax8606 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ElectronPowerMax8606()
        {
        }
    }

    public class ElectronV012 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ElectronV012()
        {
        }
    }

    public class ElectronV020 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ElectronV020()
        {
        }
    }

    public class Featherab1805Li : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Featherab1805Li()
        {
        }
    }

    public class Featherab1805Sc : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Featherab1805Sc()
        {
        }
    }

    public class Feathertpl5010 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Feathertpl5010()
        {
        }
    }

    public class IndoorAirQualityShield : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IndoorAirQualityShield()
        {
        }
    }

    public class M81wire : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M81wire()
        {
        }
    }

    public class M8420ma : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8420ma()
        {
        }
    }

    public class M8breakout4 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8breakout4()
        {
        }
    }

    public class M8Gpio : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8Gpio()
        {
        }
    }

    public class M8KeypadLcd : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8KeypadLcd()
        {
        }
    }

    public class M8Level : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8Level()
        {
        }
    }

    public class M8Quad420maBoost : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8Quad420maBoost()
        {
        }
    }

    public class M8RelayDualLatching : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8RelayDualLatching()
        {
        }
    }

    public class M8RelayQuad : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8RelayQuad()
        {
        }
    }

    public class M8Thermocouple : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public M8Thermocouple()
        {
        }
    }

    public class Max6120 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Max6120()
        {
        }
    }

    public class Motorshield : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Motorshield()
        {
        }
    }

    public class Photon : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Photon()
        {
        }
    }

    public class PhotonV019 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PhotonV019()
        {
        }
    }

    public class PhotonV100 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PhotonV100()
        {
        }
    }

    public class ProgrammerShield : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProgrammerShield()
        {
        }
    }

    public class RelayShield : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RelayShield()
        {
        }
    }

    public class Rgbbreakoutboard : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Rgbbreakoutboard()
        {
        }
    }

    public class SocketV1 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SocketV1()
        {
        }
    }

    public class Somusb2 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Somusb2()
        {
        }
    }

    public class Trackerbase2 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Trackerbase2()
        {
        }
    }

    public class Trackerbaseexp2 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Trackerbaseexp2()
        {
        }
    }
}
