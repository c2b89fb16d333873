/// <summary>
/// Declares two empty classes, Purchaser and PurchaserNew, with no members.
/// </summary>
public class Purchaser
{
}

public class PurchaserNew
{
}
