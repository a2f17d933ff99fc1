/*
 * Manages user accounts through a shared unit of work. Reads build response objects that bring in
 * each user's role, department and manager, identity documents, education records and current
 * salary row. Create and update first write the user and save. They then queue document, education
 * and salary rows keyed to that user and save a second time. Passwords are stored as BCrypt
 * hashes. Which users a caller may select depends on whether the caller's role name contains
 * "admin".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using BCrypt.Net;
using ReportingApp.Application.DTOs;
using ReportingApp.Application.Interfaces;
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;
using ReportingApp.Domain.Entities;

namespace ReportingApp.Application.Services
{
    /// <summary>
    /// Every read resolves related rows with separate repository calls per user rather than a join,
    /// and every write path stamps UTC timestamps itself.
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>
        /// Gateway to the Users, Roles, Departments, UserDocuments, UserEducation and
        /// UserSalaryDetails repositories. Create and update queue several adds and updates on it
        /// and then call SaveChangesAsync once, so they rely on that call persisting everything
        /// queued since the previous save.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Used only to copy request fields onto User entities in create and update; every response
        /// object is built by hand instead.
        /// </summary>
        private readonly IMapper _mapper;

        public UserService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise builds the fullest response in this class:
        /// core fields, role, department and manager names, the PAN and Aadhar entries, education
        /// as JSON, and every component of the current salary row.
        /// </summary>
        public async Task<UserResponse?> GetByIdAsync(int id)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(id);
            if (user is null) return null;

            // A missing role row does not fail the call; RoleName falls back to "Unknown" in the
            // response.
            var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
            // Department and manager are looked up only when the user has those ids; an id that
            // points at no row gives a null name rather than an error.
            var department = user.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value) : null;
            var manager = user.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(user.ManagerId.Value) : null;
            
            // Fetch KYC Documents
            var documents = await _unitOfWork.UserDocuments.FindAsync(d => d.UserId == id);
            // All education rows for the user are read, and the JSON built below keeps the order
            // in which the repository returns them.
            var educationRecords = await _unitOfWork.UserEducation.FindAsync(e => e.UserId == id);
            // Only a row flagged IsCurrent is used. If several are flagged, the first one returned
            // wins. With none, every salary component in the response is null.
            var salaryDetails = (await _unitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == id && s.IsCurrent == true)).FirstOrDefault();

            // Documents are told apart by the exact type strings "PAN" and "AADHAR", the same
            // strings create and update write. If a user has two rows of one type, only the first
            // returned is shown.
            var panDoc = documents.FirstOrDefault(d => d.DocumentType == "PAN");
            var aadharDoc = documents.FirstOrDefault(d => d.DocumentType == "AADHAR");

            // Education is returned as a JSON array of objects with Degree, Tenure, Grade and
            // Board, the same shape that create and update parse back case-insensitively.
            // Institution is not included. A user with no records gets null rather than "[]".
            return new UserResponse
            {
                Id = user.Id,
                Username = user.Username,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                PhoneNumber = user.PhoneNumber,
                RoleId = user.RoleId,
                RoleName = role?.RoleName ?? "Unknown",
                DepartmentId = user.DepartmentId,
                DepartmentName = department?.DepartmentName,
                ManagerId = user.ManagerId,
                ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                IsActive = user.IsActive,
                Salary = user.Salary,
                HireDate = user.HireDate,
                DateOfBirth = user.DateOfBirth,
                CreatedAt = user.CreatedAt,
                
                // KYC Documents
                PAN = panDoc?.DocumentNumber,
                PanImage = panDoc?.DocumentImageFront,
                AadharCard = aadharDoc?.DocumentNumber,
                AadharImage = aadharDoc?.DocumentImageFront,
                Education = educationRecords.Any() ? 
                    System.Text.Json.JsonSerializer.Serialize(
                        educationRecords.Select(e => new { 
                            Degree = e.Degree, 
                            Tenure = e.Tenure, 
                            Grade = e.Grade, 
                            Board = e.BoardUniversity 
                        })
                    ) : null,
                
                // Salary Components
                PerKmCharges = salaryDetails?.PerKmCharges,
                DA = salaryDetails?.DA,
                TA = salaryDetails?.TA,
                BasicSalary = salaryDetails?.BasicSalary,
                HRA = salaryDetails?.HRA,
                MedicalAllowance = salaryDetails?.MedicalAllowance,
                OtherAllowances = salaryDetails?.OtherAllowances,
                PFDeduction = salaryDetails?.PFDeduction,
                OtherDeductions = salaryDetails?.OtherDeductions
            };
        }

        /// <summary>
        /// Applies the GetByIdAsync assembly to every user. Each user costs four repository calls
        /// (role, documents, education, salary) plus one more each for a set department or manager,
        /// so 100 users need at least 400 calls.
        /// </summary>
        public async Task<IEnumerable<UserResponse>> GetAllAsync()
        {
            var users = await _unitOfWork.Users.GetAllAsync();
            var userResponses = new List<UserResponse>();

            foreach (var user in users)
            {
                var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
                var department = user.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value) : null;
                var manager = user.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(user.ManagerId.Value) : null;
                
                // Fetch KYC Documents
                var documents = await _unitOfWork.UserDocuments.FindAsync(d => d.UserId == user.Id);
                var educationRecords = await _unitOfWork.UserEducation.FindAsync(e => e.UserId == user.Id);
                var salaryDetails = (await _unitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == user.Id && s.IsCurrent == true)).FirstOrDefault();

                // Same first-match-per-type rule as GetByIdAsync.
                var panDoc = documents.FirstOrDefault(d => d.DocumentType == "PAN");
                var aadharDoc = documents.FirstOrDefault(d => d.DocumentType == "AADHAR");

                var userResponse = new UserResponse
                {
                    Id = user.Id,
                    Username = user.Username,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    PhoneNumber = user.PhoneNumber,
                    RoleId = user.RoleId,
                    RoleName = role?.RoleName ?? "Unknown",
                    DepartmentId = user.DepartmentId,
                    DepartmentName = department?.DepartmentName,
                    ManagerId = user.ManagerId,
                    ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                    IsActive = user.IsActive,
                    Salary = user.Salary,
                    HireDate = user.HireDate,
                    DateOfBirth = user.DateOfBirth,
                    CreatedAt = user.CreatedAt,
                    
                    // KYC Documents
                    PAN = panDoc?.DocumentNumber,
                    PanImage = panDoc?.DocumentImageFront,
                    AadharCard = aadharDoc?.DocumentNumber,
                    AadharImage = aadharDoc?.DocumentImageFront,
                    Education = educationRecords.Any() ? 
                        System.Text.Json.JsonSerializer.Serialize(
                            educationRecords.Select(e => new { 
                                Degree = e.Degree, 
                                Tenure = e.Tenure, 
                                Grade = e.Grade, 
                                Board = e.BoardUniversity 
                            })
                        ) : null,
                    
                    // Salary Components
                    PerKmCharges = salaryDetails?.PerKmCharges,
                    DA = salaryDetails?.DA,
                    TA = salaryDetails?.TA,
                    BasicSalary = salaryDetails?.BasicSalary,
                    HRA = salaryDetails?.HRA,
                    MedicalAllowance = salaryDetails?.MedicalAllowance,
                    OtherAllowances = salaryDetails?.OtherAllowances,
                    PFDeduction = salaryDetails?.PFDeduction,
                    OtherDeductions = salaryDetails?.OtherDeductions
                };

                userResponses.Add(userResponse);
            }

            return userResponses;
        }

        /// <summary>
        /// Checks the document pairing rule, inserts the user with a hashed password and saves. It
        /// then queues document, education and salary rows under the new id and saves again. The
        /// response repeats the request's document, education and salary values instead of reading
        /// the stored rows back.
        /// </summary>
        public async Task<UserResponse> CreateAsync(CreateUserRequest request)
        {
            // Validate PAN and Aadhar constraints
            if (!string.IsNullOrEmpty(request.PanImage) && string.IsNullOrEmpty(request.PAN))
            {
                // An image without its number is rejected before anything is written; a number
                // without an image is accepted.
                throw new InvalidOperationException("PAN number is required when PAN image is uploaded");
            }

            // The same pairing rule applies to the Aadhar number and image.
            if (!string.IsNullOrEmpty(request.AadharImage) && string.IsNullOrEmpty(request.AadharCard))
            {
                throw new InvalidOperationException("Aadhar number is required when Aadhar image is uploaded");
            }

            // Map to entity
            var user = _mapper.Map<User>(request);
            
            // Set after mapping, so this UTC time replaces whatever the mapper put in CreatedAt.
            user.CreatedAt = DateTime.UtcNow;
            
            // When the request has no CreatedBy, the entity keeps whatever value the mapper gave
            // it.
            if (request.CreatedBy.HasValue)
            {
                user.CreatedBy = request.CreatedBy; // Keep as nullable int
            }

            // Hash password before saving
            user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(request.Password);
            // createdUser is the entity returned by the repository. Its Id is first read for the
            // child rows only after the save that follows.
            var createdUser = await _unitOfWork.Users.AddAsync(user);
            
            // Save user first to get the ID
            await _unitOfWork.SaveChangesAsync();

            // 1. Save KYC Documents (PAN and Aadhar)
            if (!string.IsNullOrEmpty(request.PAN) || !string.IsNullOrEmpty(request.PanImage))
            {
                // Queued when either the number or the image is present. Because of the check
                // above, a stored image always comes with a number, but a number may be stored
                // without an image.
                var panDoc = new UserDocument
                {
                    UserId = createdUser.Id,
                    DocumentType = "PAN",
                    DocumentNumber = request.PAN,
                    DocumentImageFront = request.PanImage,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };
                await _unitOfWork.UserDocuments.AddAsync(panDoc);
            }

            // Same rule as the PAN row: the number alone is enough, and an image always has a
            // number by this point.
            if (!string.IsNullOrEmpty(request.AadharCard) || !string.IsNullOrEmpty(request.AadharImage))
            {
                var aadharDoc = new UserDocument
                {
                    UserId = createdUser.Id,
                    DocumentType = "AADHAR",
                    DocumentNumber = request.AadharCard,
                    DocumentImageFront = request.AadharImage,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };
                await _unitOfWork.UserDocuments.AddAsync(aadharDoc);
            }

            // 2. Save Education Records
            if (!string.IsNullOrEmpty(request.Education))
            {
                // Education arrives as a JSON array string, and property names bind
                // case-insensitively, so "degree" and "Degree" both fill Degree. Malformed JSON
                // makes JsonSerializer throw here, after the first SaveChangesAsync has already
                // stored the user row.
                var educationRecords = JsonSerializer.Deserialize<List<EducationDto>>(request.Education, 
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                
                // Deserialize returns null for the JSON literal null, and then no education rows
                // are added; "[]" also adds none.
                if (educationRecords != null)
                {
                    foreach (var edu in educationRecords)
                    {
                        // Degree and Institution fall back to empty strings when missing, while
                        // BoardUniversity keeps a null Board as null. Institution and
                        // BoardUniversity both take the Board value.
                        await _unitOfWork.UserEducation.AddAsync(new UserEducation
                        {
                            UserId = createdUser.Id,
                            Degree = edu.Degree ?? "",
                            Institution = edu.Board ?? "",
                            BoardUniversity = edu.Board,
                            Tenure = edu.Tenure,
                            Grade = edu.Grade,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        });
                    }
                }
            }

            // 3. Save Salary Components
            if (request.PerKmCharges.HasValue || request.DA.HasValue || request.TA.HasValue || 
                request.BasicSalary.HasValue || request.HRA.HasValue || 
                request.MedicalAllowance.HasValue || request.OtherAllowances.HasValue ||
                request.PFDeduction.HasValue || request.OtherDeductions.HasValue)
            {
                // A salary row is created only when at least one of the nine components has a
                // value, and it starts out current and effective from now. Example: a request
                // carrying only HRA = 5000 gets one row with HRA 5000 and the other eight
                // components null.
                await _unitOfWork.UserSalaryDetails.AddAsync(new UserSalaryDetails
                {
                    UserId = createdUser.Id,
                    PerKmCharges = request.PerKmCharges,
                    DA = request.DA,
                    TA = request.TA,
                    BasicSalary = request.BasicSalary,
                    HRA = request.HRA,
                    MedicalAllowance = request.MedicalAllowance,
                    OtherAllowances = request.OtherAllowances,
                    PFDeduction = request.PFDeduction,
                    OtherDeductions = request.OtherDeductions,
                    EffectiveFrom = DateTime.UtcNow,
                    IsCurrent = true,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });
            }

            // Save all KYC data and salary components
            await _unitOfWork.SaveChangesAsync();

            // Role, department and manager are looked up after the second save, only to fill the
            // display names in the response.
            var role = await _unitOfWork.Roles.GetByIdAsync(createdUser.RoleId);
            var department = createdUser.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(createdUser.DepartmentId.Value) : null;
            var manager = createdUser.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(createdUser.ManagerId.Value) : null;

            return new UserResponse
            {
                Id = createdUser.Id,
                Username = createdUser.Username,
                Email = createdUser.Email,
                FirstName = createdUser.FirstName,
                LastName = createdUser.LastName,
                PhoneNumber = createdUser.PhoneNumber,
                RoleId = createdUser.RoleId,
                RoleName = role?.RoleName ?? "Unknown",
                DepartmentId = createdUser.DepartmentId,
                DepartmentName = department?.DepartmentName,
                ManagerId = createdUser.ManagerId,
                ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                IsActive = createdUser.IsActive,
                Salary = createdUser.Salary,
                HireDate = createdUser.HireDate,
                DateOfBirth = createdUser.DateOfBirth,
                CreatedAt = createdUser.CreatedAt,
                
                // KYC Documents (include in response)
                PAN = request.PAN,
                PanImage = request.PanImage,
                AadharCard = request.AadharCard,
                AadharImage = request.AadharImage,
                Education = request.Education,
                
                // Salary Components (include in response)
                PerKmCharges = request.PerKmCharges,
                DA = request.DA,
                TA = request.TA,
                BasicSalary = request.BasicSalary,
                HRA = request.HRA,
                MedicalAllowance = request.MedicalAllowance,
                OtherAllowances = request.OtherAllowances,
                PFDeduction = request.PFDeduction,
                OtherDeductions = request.OtherDeductions
            };
        }

        /// <summary>
        /// Returns null for an unknown id before any validation runs, so a missing user never
        /// raises the pairing exceptions. Otherwise it updates and saves the user, then merges the
        /// documents, replaces education when given, merges the current salary row, and saves
        /// again.
        /// </summary>
        public async Task<UserResponse?> UpdateAsync(int id, UpdateUserRequest request)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(id);
            if (user is null) return null;

            // Validate PAN and Aadhar constraints
            if (!string.IsNullOrEmpty(request.PanImage) && string.IsNullOrEmpty(request.PAN))
            {
                throw new InvalidOperationException("PAN number is required when PAN image is uploaded");
            }

            if (!string.IsNullOrEmpty(request.AadharImage) && string.IsNullOrEmpty(request.AadharCard))
            {
                throw new InvalidOperationException("Aadhar number is required when Aadhar image is uploaded");
            }

            // Capture original role before mapping
            var originalRoleId = user.RoleId;

            // Map request to entity
            _mapper.Map(request, user);
            
            // Restore original role if RoleId was not provided in request
            if (!request.RoleId.HasValue)
            {
                // The role captured before mapping is put back whenever the request has no RoleId,
                // so the stored role changes only when one is supplied.
                user.RoleId = originalRoleId;
            }
            
            // UpdatedAt is stamped on every update of an existing user; UpdatedBy changes only
            // when the request provides it.
            user.UpdatedAt = DateTime.UtcNow;
            if (request.UpdatedBy.HasValue)
            {
                user.UpdatedBy = request.UpdatedBy; // Keep as nullable int
            }

            // The user row is saved on its own before any child rows are touched, so the user
            // changes stay stored even if a later step throws.
            await _unitOfWork.Users.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();

            // 1. Update KYC Documents (PAN and Aadhar)
            var existingDocs = await _unitOfWork.UserDocuments.FindAsync(d => d.UserId == id);
            // Existing documents are matched by the same type strings used on read, and only the
            // first row of each type is changed.
            var panDoc = existingDocs.FirstOrDefault(d => d.DocumentType == "PAN");
            var aadharDoc = existingDocs.FirstOrDefault(d => d.DocumentType == "AADHAR");

            // When the request leaves both the PAN number and the image empty, the stored PAN row
            // is left as it is.
            if (!string.IsNullOrEmpty(request.PAN) || !string.IsNullOrEmpty(request.PanImage))
            {
                if (panDoc != null)
                {
                    // Each part is overwritten only when supplied, so sending just a new number
                    // keeps the old image, and the other way round.
                    if (!string.IsNullOrEmpty(request.PAN)) panDoc.DocumentNumber = request.PAN;
                    if (!string.IsNullOrEmpty(request.PanImage)) panDoc.DocumentImageFront = request.PanImage;
                    panDoc.UpdatedAt = DateTime.UtcNow;
                    await _unitOfWork.UserDocuments.UpdateAsync(panDoc);
                }
                else
                {
                    // If there is no stored PAN row yet, one is created from whatever parts were
                    // supplied.
                    await _unitOfWork.UserDocuments.AddAsync(new UserDocument
                    {
                        UserId = id,
                        DocumentType = "PAN",
                        DocumentNumber = request.PAN,
                        DocumentImageFront = request.PanImage,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    });
                }
            }

            // The Aadhar row follows the same rules: it is skipped when both parts are empty,
            // patched part by part when it exists, and created when it does not.
            if (!string.IsNullOrEmpty(request.AadharCard) || !string.IsNullOrEmpty(request.AadharImage))
            {
                if (aadharDoc != null)
                {
                    if (!string.IsNullOrEmpty(request.AadharCard)) aadharDoc.DocumentNumber = request.AadharCard;
                    if (!string.IsNullOrEmpty(request.AadharImage)) aadharDoc.DocumentImageFront = request.AadharImage;
                    aadharDoc.UpdatedAt = DateTime.UtcNow;
                    await _unitOfWork.UserDocuments.UpdateAsync(aadharDoc);
                }
                else
                {
                    await _unitOfWork.UserDocuments.AddAsync(new UserDocument
                    {
                        UserId = id,
                        DocumentType = "AADHAR",
                        DocumentNumber = request.AadharCard,
                        DocumentImageFront = request.AadharImage,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    });
                }
            }

            // 2. Update Education Records (Delete old and Add new)
            if (!string.IsNullOrEmpty(request.Education))
            {
                // Education is replaced as a whole, but only when the request carries a non-empty
                // Education string; a null or empty one keeps the existing records. Sending "[]"
                // removes every record and adds none.
                var existingEducation = await _unitOfWork.UserEducation.FindAsync(e => e.UserId == id);
                foreach (var edu in existingEducation)
                {
                    await _unitOfWork.UserEducation.DeleteAsync(edu);
                }

                // Parsed with the same case-insensitive options and field fallbacks as in create.
                var educationRecords = JsonSerializer.Deserialize<List<EducationDto>>(request.Education, 
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                
                if (educationRecords != null)
                {
                    foreach (var edu in educationRecords)
                    {
                        await _unitOfWork.UserEducation.AddAsync(new UserEducation
                        {
                            UserId = id,
                            Degree = edu.Degree ?? "",
                            Institution = edu.Board ?? "",
                            BoardUniversity = edu.Board,
                            Tenure = edu.Tenure,
                            Grade = edu.Grade,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        });
                    }
                }
            }

            // 3. Update Salary Components
            var currentSalary = (await _unitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == id && s.IsCurrent == true)).FirstOrDefault();
            // The current salary row is patched field by field, and a null component in the
            // request keeps the stored value. Example: stored HRA 5000 and DA 100 with a request
            // carrying only DA 200 gives HRA 5000 and DA 200. When no component is supplied, the
            // salary row is not touched.
            if (request.PerKmCharges.HasValue || request.DA.HasValue || request.TA.HasValue || 
                request.BasicSalary.HasValue || request.HRA.HasValue || 
                request.MedicalAllowance.HasValue || request.OtherAllowances.HasValue ||
                request.PFDeduction.HasValue || request.OtherDeductions.HasValue)
            {
                if (currentSalary != null)
                {
                    currentSalary.PerKmCharges = request.PerKmCharges ?? currentSalary.PerKmCharges;
                    currentSalary.DA = request.DA ?? currentSalary.DA;
                    currentSalary.TA = request.TA ?? currentSalary.TA;
                    currentSalary.BasicSalary = request.BasicSalary ?? currentSalary.BasicSalary;
                    currentSalary.HRA = request.HRA ?? currentSalary.HRA;
                    currentSalary.MedicalAllowance = request.MedicalAllowance ?? currentSalary.MedicalAllowance;
                    currentSalary.OtherAllowances = request.OtherAllowances ?? currentSalary.OtherAllowances;
                    currentSalary.PFDeduction = request.PFDeduction ?? currentSalary.PFDeduction;
                    currentSalary.OtherDeductions = request.OtherDeductions ?? currentSalary.OtherDeductions;
                    currentSalary.UpdatedAt = DateTime.UtcNow;
                    await _unitOfWork.UserSalaryDetails.UpdateAsync(currentSalary);
                }
                else
                {
                    // When the user has no current salary row, a new current row is created
                    // exactly as in create.
                    await _unitOfWork.UserSalaryDetails.AddAsync(new UserSalaryDetails
                    {
                        UserId = id,
                        PerKmCharges = request.PerKmCharges,
                        DA = request.DA,
                        TA = request.TA,
                        BasicSalary = request.BasicSalary,
                        HRA = request.HRA,
                        MedicalAllowance = request.MedicalAllowance,
                        OtherAllowances = request.OtherAllowances,
                        PFDeduction = request.PFDeduction,
                        OtherDeductions = request.OtherDeductions,
                        EffectiveFrom = DateTime.UtcNow,
                        IsCurrent = true,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    });
                }
            }

            // Save all KYC data and salary components
            await _unitOfWork.SaveChangesAsync();

            // Looked up from the updated entity, so the names reflect a role, department or
            // manager changed by this request.
            var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
            var department = user.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value) : null;
            var manager = user.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(user.ManagerId.Value) : null;

            // Document, education and salary fields repeat the request, not the stored rows. A
            // field the request left out comes back null even when the stored value was kept
            // above.
            return new UserResponse
            {
                Id = user.Id,
                Username = user.Username,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                PhoneNumber = user.PhoneNumber,
                RoleId = user.RoleId,
                RoleName = role?.RoleName ?? "Unknown",
                DepartmentId = user.DepartmentId,
                DepartmentName = department?.DepartmentName,
                ManagerId = user.ManagerId,
                ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                IsActive = user.IsActive,
                Salary = user.Salary,
                HireDate = user.HireDate,
                DateOfBirth = user.DateOfBirth,
                CreatedAt = user.CreatedAt,
                
                // KYC Documents (include in response)
                PAN = request.PAN,
                PanImage = request.PanImage,
                AadharCard = request.AadharCard,
                AadharImage = request.AadharImage,
                Education = request.Education,
                
                // Salary Components (include in response)
                PerKmCharges = request.PerKmCharges,
                DA = request.DA,
                TA = request.TA,
                BasicSalary = request.BasicSalary,
                HRA = request.HRA,
                MedicalAllowance = request.MedicalAllowance,
                OtherAllowances = request.OtherAllowances,
                PFDeduction = request.PFDeduction,
                OtherDeductions = request.OtherDeductions
            };
        }

        /// <summary>
        /// Returns false when no user has the id. Otherwise it deletes the user row through the
        /// repository and saves; this method issues no deletes for the user's document, education
        /// or salary rows.
        /// </summary>
        public async Task<bool> DeleteAsync(int id)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(id);
            if (user is null) return false;

            await _unitOfWork.Users.DeleteAsync(user);
            await _unitOfWork.SaveChangesAsync();
            
            return true;
        }

        /// <summary>
        /// Lists the users with the given role id. The responses carry only core, role, department
        /// and manager fields, so document, education and salary fields keep their defaults.
        /// </summary>
        public async Task<IEnumerable<UserResponse>> GetByRoleAsync(int roleId)
        {
            var users = await _unitOfWork.Users.FindAsync(u => u.RoleId == roleId);
            var userResponses = new List<UserResponse>();

            foreach (var user in users)
            {
                var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
                var department = user.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value) : null;
                var manager = user.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(user.ManagerId.Value) : null;

                userResponses.Add(new UserResponse
                {
                    Id = user.Id,
                    Username = user.Username,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    PhoneNumber = user.PhoneNumber,
                    RoleId = user.RoleId,
                    RoleName = role?.RoleName ?? "Unknown",
                    DepartmentId = user.DepartmentId,
                    DepartmentName = department?.DepartmentName,
                    ManagerId = user.ManagerId,
                    ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                    IsActive = user.IsActive,
                    Salary = user.Salary,
                    HireDate = user.HireDate,
                    DateOfBirth = user.DateOfBirth,
                    CreatedAt = user.CreatedAt
                });
            }

            return userResponses;
        }

        /// <summary>
        /// Lists the users in the given department, with the same reduced response as
        /// GetByRoleAsync. DepartmentName is the same on every entry, or null on all of them if the
        /// department row is missing.
        /// </summary>
        public async Task<IEnumerable<UserResponse>> GetByDepartmentAsync(int departmentId)
        {
            var users = await _unitOfWork.Users.FindAsync(u => u.DepartmentId == departmentId);
            var userResponses = new List<UserResponse>();

            foreach (var user in users)
            {
                var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
                var department = user.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value) : null;
                var manager = user.ManagerId.HasValue ? await _unitOfWork.Users.GetByIdAsync(user.ManagerId.Value) : null;

                userResponses.Add(new UserResponse
                {
                    Id = user.Id,
                    Username = user.Username,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    PhoneNumber = user.PhoneNumber,
                    RoleId = user.RoleId,
                    RoleName = role?.RoleName ?? "Unknown",
                    DepartmentId = user.DepartmentId,
                    DepartmentName = department?.DepartmentName,
                    ManagerId = user.ManagerId,
                    ManagerName = manager != null ? $"{manager.FirstName} {manager.LastName}" : null,
                    IsActive = user.IsActive,
                    Salary = user.Salary,
                    HireDate = user.HireDate,
                    DateOfBirth = user.DateOfBirth,
                    CreatedAt = user.CreatedAt
                });
            }

            return userResponses;
        }

        /// <summary>
        /// Returns the users the given user may pick from. An unknown user, or one whose role row
        /// is missing, gets an empty list rather than an error.
        /// </summary>
        public async Task<IEnumerable<UserResponse>> GetSelectableUsersAsync(int userId)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(userId);
            if (user == null)
                return new List<UserResponse>();

            var currentUserRole = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
            if (currentUserRole == null)
                return new List<UserResponse>();

            // Check if current user is Admin
            bool isAdmin = currentUserRole.RoleName?.ToLower().Contains("admin") ?? false;

            IEnumerable<User> selectableUsers;

            // A role counts as admin when its name contains "admin" in any letter case, so
            // "Admin", "SuperAdmin" and "Administrator" all qualify; a null role name does not.
            if (isAdmin)
            {
                // ADMIN: Get all users EXCEPT other admins
                var allUsers = await _unitOfWork.Users.GetAllAsync();
                
                // Get all admin role IDs
                var allRoles = await _unitOfWork.Roles.GetAllAsync();
                // Admin role ids are collected with the same substring rule, so an admin caller
                // sees every non-admin user. Since the caller's own role is an admin role, that
                // list never includes the caller.
                var adminRoleIds = allRoles
                    .Where(r => r.RoleName != null && r.RoleName.ToLower().Contains("admin"))
                    .Select(r => r.Id)
                    .ToHashSet();
                
                // Filter out users with admin roles
                selectableUsers = allUsers.Where(u => !adminRoleIds.Contains(u.RoleId));
            }
            else
            {
                // MANAGER/EMPLOYEE: Only subordinates (users they manage), excluding admins
                var allSelectableUsers = await _unitOfWork.Users.FindAsync(u => u.ManagerId == userId);
                
                // Get all admin role IDs
                var allRoles = await _unitOfWork.Roles.GetAllAsync();
                // Non-admin callers see only their direct reports, meaning users whose ManagerId
                // equals their id. Reports of those reports are not included, and admin-role users
                // are removed by the same rule.
                var adminRoleIds = allRoles
                    .Where(r => r.RoleName != null && r.RoleName.ToLower().Contains("admin"))
                    .Select(r => r.Id)
                    .ToHashSet();
                
                // Filter out admins from subordinates
                selectableUsers = allSelectableUsers.Where(u => !adminRoleIds.Contains(u.RoleId));
            }

            var userResponses = new List<UserResponse>();

            // These responses skip the manager lookup, so ManagerName stays null. The department
            // lookup is made only for users who have one, and document, education and salary
            // fields keep their defaults.
            foreach (var u in selectableUsers)
            {
                var userRole = await _unitOfWork.Roles.GetByIdAsync(u.RoleId);
                var dept = u.DepartmentId.HasValue ? await _unitOfWork.Departments.GetByIdAsync(u.DepartmentId.Value) : null;

                userResponses.Add(new UserResponse
                {
                    Id = u.Id,
                    Username = u.Username,
                    Email = u.Email,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    PhoneNumber = u.PhoneNumber,
                    RoleId = u.RoleId,
                    RoleName = userRole?.RoleName ?? "Unknown",
                    DepartmentId = u.DepartmentId,
                    DepartmentName = dept?.DepartmentName,
                    ManagerId = u.ManagerId,
                    IsActive = u.IsActive,
                    Salary = u.Salary,
                    HireDate = u.HireDate,
                    DateOfBirth = u.DateOfBirth,
                    CreatedAt = u.CreatedAt
                });
            }

            return userResponses;
        }

        /// <summary>
        /// Tells whether a user already holds the given username, email or phone number. The field
        /// name is matched case-insensitively, so "Email" and "EMAIL" both work, and any other
        /// field name returns false without a lookup.
        /// </summary>
        public async Task<bool> CheckDuplicateAsync(string field, string value, int? excludeUserId = null)
        {
            IEnumerable<User> users;

            switch (field.ToLower())
            {
                case "username":
                    users = await _unitOfWork.Users.FindAsync(u => u.Username == value);
                    break;
                case "email":
                    users = await _unitOfWork.Users.FindAsync(u => u.Email == value);
                    break;
                case "phone":
                    users = await _unitOfWork.Users.FindAsync(u => u.PhoneNumber == value);
                    break;
                default:
                    return false;
            }

            // Exclude current user if updating
            if (excludeUserId.HasValue)
            {
                // During an update the caller passes its own id so that its current value does not
                // count as a duplicate. Example: user 7 keeping the same email passes 7, and only
                // a different user with that email makes the result true.
                users = users.Where(u => u.Id != excludeUserId.Value);
            }

            // Any remaining match means the value is already taken.
            return users.Any();
        }


        /// <summary>
        /// Returns false for an unknown id. It throws UnauthorizedAccessException when the current
        /// password does not match; otherwise it stores a BCrypt hash of the new password, stamps
        /// UpdatedAt and saves.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(int id, ChangePasswordRequest request)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(id);
            if (user is null) return false;

            // Verify current password
            bool isPasswordValid = false;
            try
            {
                // BCrypt.Verify checks the plain password against the stored hash, which carries
                // its own salt and cost.
                isPasswordValid = BCrypt.Net.BCrypt.Verify(request.CurrentPassword, user.PasswordHash);
            }
            catch
            {
                // Fallback for legacy or plain text passwords if verify fails
                isPasswordValid = user.PasswordHash == request.CurrentPassword;
            }

            if (!isPasswordValid)
            {
                // A mismatch leaves the stored hash unchanged, since nothing has been modified or
                // saved yet.
                throw new UnauthorizedAccessException("Current password is incorrect.");
            }

            // Hash new password
            user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(request.NewPassword);
            // The new hash uses BCrypt's default cost, the same as in create.
            user.UpdatedAt = DateTime.UtcNow;
            
            await _unitOfWork.Users.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();
            
            return true;
        }

    }
}
