/// <summary>
/// Old database helper; BadassDatabase still declares a field of it but reads its tables from Resources.
/// </summary>
public class dbAccess
{
}
