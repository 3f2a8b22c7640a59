/*
 * Declares five Adafruit board element types. Each is an EagleBoard subclass with an empty
 * constructor, so a new instance holds only what EagleBoard's construction gives it. BoardsLibrary
 * creates each one through a parameterless factory and gives it a display name: for example,
 * "Adafruit Mini TFT" creates A096in160x80TftDisplay.
 */
namespace Circuit2.Elements.Boards.Adafruit
{
    public class A054AlphanumericV01 : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public A054AlphanumericV01()
        {
        }
    }

    public class A05mm4Pin : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public A05mm4Pin()
        {
        }
    }

    public class A096in128x64OledStemmaQt : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public A096in128x64OledStemmaQt()
        {
        }
    }

    public class A096in160x80TftDisplay : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public A096in160x80TftDisplay()
        {
        }
    }

    public class A10dof : EagleBoard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public A10dof()
        {
        }
    }
}
