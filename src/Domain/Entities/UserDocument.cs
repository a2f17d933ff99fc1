namespace ReportingApp.Domain.Entities;

/// <summary>
/// A KYC document of a user: DocumentType is "PAN" or "AADHAR".
/// </summary>
public class UserDocument
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string DocumentType { get; set; } = null!;
    public string? DocumentNumber { get; set; }
    public string? DocumentImageFront { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
