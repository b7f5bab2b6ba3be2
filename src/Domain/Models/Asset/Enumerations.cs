namespace Prireto.Transitware.Domain.Enumerations;

/// <summary>The ways a display's online state can be checked; several may be combined.</summary>
[Flags]
public enum OnlineCheckMechanism
{
    None = 0,
    Mqtt = 1,
    Ping = 2,
    Avms = 4
}

/// <summary>Whether any or all of the chosen mechanisms must report the display online.</summary>
public enum OnlineCheckMatch
{
    Any,
    All
}

/// <summary>The kind of a connected equipment; stored by name, unknown names read as Unknown.</summary>
public enum ConnectedEquipmentType
{
    Unknown,
    Cam,
    Cpu,
    Dem,
    Dpm,
    Poe,
    Sys,
    Vcg
}
