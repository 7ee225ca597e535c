/// <summary>
/// Declares an empty internal class that holds no members or behavior.
/// </summary>
internal class ILLicenseModule
{
}
