namespace SerialDmxDriver.SPI
{
    /// <summary>
    /// Marks a widget driver implementation; it declares no members of its own.
    /// </summary>
    public interface IDriver
    {
    }
}
