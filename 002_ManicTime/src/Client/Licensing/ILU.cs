namespace ManicTime.Client.Licensing;

/// <summary>Makes a license from the user's choice.</summary>
public interface ILU
{
    License Create(CreateLicense createLicense);
}
