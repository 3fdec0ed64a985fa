namespace StatiGen.Core.Models.Data;

public class Build
{
    public int Id { get; set; }
}
