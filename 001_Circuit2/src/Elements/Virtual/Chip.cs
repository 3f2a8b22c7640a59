namespace Circuit2.Elements.Virtual
{
    /// <summary>
    /// A chip that takes part in the simulations as a service, with no body in the scene.
    /// </summary>
    public class Chip
    {
    }
}
