namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public enum ClientValidStatus
{
    Valid,
    Invalid,
    NotLogged
}
