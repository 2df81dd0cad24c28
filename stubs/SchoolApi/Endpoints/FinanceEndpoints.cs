// Stand-in for the school's HTTP API server (stubs/SchoolApi): its finance routes.
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stands in for the school API's finance routes (api/Finance, read by FinanceApiClient): fee
/// types and structures, the class fee ledger computed from the term register, payments with
/// receipt numbers, discounts and balances carried from one term to the next.
/// </summary>
public static class FinanceEndpoints
{
    public static void MapFinanceEndpoints(this WebApplication app)
    {
        var api = app.MapGroup("api/Finance");

        // ---- fee types
        api.MapGet("fee-types", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.FeeTypes.OrderBy(f => f.FeeName).ToList()));
        });

        api.MapPost("fee-types", (SchoolStore db, FeeType body) =>
        {
            lock (db.Sync)
            {
                body.FeeTypeId = db.NextFeeTypeId();
                if (body.ModifiedDate == default) body.ModifiedDate = DateTime.Now;
                db.FeeTypes.Add(body);
                return Results.Ok(Ok(body, "Fee type created."));
            }
        });

        api.MapPut("fee-types/{id:int}", (SchoolStore db, int id, FeeType body) =>
        {
            lock (db.Sync)
            {
                var index = db.FeeTypes.FindIndex(f => f.FeeTypeId == id);
                if (index < 0) return Results.NotFound(Fail($"Fee type {id} not found."));
                body.FeeTypeId = id;
                body.ModifiedDate = DateTime.Now;
                db.FeeTypes[index] = body;
                return Results.Ok(Ok(body, "Fee type updated."));
            }
        });

        api.MapDelete("fee-types/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync)
                return db.FeeTypes.RemoveAll(f => f.FeeTypeId == id) == 0
                    ? Results.NotFound(Fail($"Fee type {id} not found."))
                    : Results.Ok(Ok(true, "Fee type deleted."));
        });

        // ---- fee structures
        api.MapGet("fees/structure", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.FeeStructures.OrderBy(f => f.FeeStructureId).ToList()));
        });

        api.MapPost("fees/structure", (SchoolStore db, FeeStructure body) =>
        {
            lock (db.Sync)
            {
                body.FeeStructureId = db.NextFeeStructureId();
                FillStructure(db, body);
                db.FeeStructures.Add(body);
                return Results.Ok(Ok(body, "Fee structure created."));
            }
        });

        api.MapPut("fees/structure/{id:int}", (SchoolStore db, int id, FeeStructure body) =>
        {
            lock (db.Sync)
            {
                var index = db.FeeStructures.FindIndex(f => f.FeeStructureId == id);
                if (index < 0) return Results.NotFound(Fail($"Fee structure {id} not found."));
                body.FeeStructureId = id;
                FillStructure(db, body);
                db.FeeStructures[index] = body;
                return Results.Ok(Ok(body, "Fee structure updated."));
            }
        });

        // ---- ledger, charges, payments
        api.MapGet("student-fee-ledger", (SchoolStore db, string? academicYear, string? term, string? className, string? section,
            string? paymentCode, string? searchTerm, string? status) =>
        {
            lock (db.Sync)
            {
                var rows = Students(db, academicYear, term, className, section, searchTerm, status)
                    .Where(e => string.IsNullOrWhiteSpace(paymentCode) || SchoolStore.Same(PaymentCodeOf(e.Term, e.Master), paymentCode))
                    .Select((e, i) => LedgerRow(db, e.Term, e.Master, i + 1))
                    .ToList();
                return Results.Ok(Ok(rows, $"{rows.Count} student(s)."));
            }
        });

        api.MapGet("student-fee-charges", (SchoolStore db, string? academicYear, string? term, string? className, string? section, int? studentTermId) =>
        {
            lock (db.Sync)
            {
                var row = studentTermId.HasValue ? db.FindTermRow(studentTermId.Value) : null;
                if (studentTermId.HasValue && row == null) return Results.Ok(Ok(new List<object>()));
                var charges = row != null
                    ? db.ChargesFor(row.AcademicYear, row.Term, row.Class, db.SectionOf(row))
                    : db.ChargesFor(academicYear, term, className, SchoolStore.Same(section, "ALL") ? null : section);
                return Results.Ok(Ok(charges.Select(c => new
                {
                    studentTermId = row?.StudentTermId ?? 0,
                    c.FeeStructureId,
                    c.FeeTypeId,
                    c.FeeName,
                    c.Description,
                    c.Amount,
                    c.DueDate
                }).ToList()));
            }
        });

        api.MapPost("process-payment", (SchoolStore db, PaymentBody body) =>
        {
            lock (db.Sync)
            {
                var row = db.FindTermRow(body.StudentTermId);
                if (row == null)
                    return Results.Ok(new { success = false, errorMessage = $"Student term record {body.StudentTermId} not found.", transactionId = 0 });
                if (body.Amount <= 0)
                    return Results.Ok(new { success = false, errorMessage = "Amount must be greater than zero.", transactionId = 0 });
                var payment = db.AddPayment(row, body.Amount, body.PaymentDate, body.PaymentMethod, body.ReferenceNumber, body.Notes, body.ReceivedBy);
                return Results.Ok(new { success = true, errorMessage = (string?)null, transactionId = payment.TransactionId, receiptNumber = payment.ReceiptNumber });
            }
        });

        api.MapGet("student-payments", (SchoolStore db, string? academicYear, string? term, string? studentNumber) =>
        {
            lock (db.Sync)
            {
                var lines = db.FeePayments
                    .Where(p => SchoolStore.Same(p.StudentNumber, studentNumber) && SchoolStore.Same(p.AcademicYear, academicYear) && SchoolStore.Same(p.Term, term))
                    .OrderBy(p => p.PaymentDate).ThenBy(p => p.TransactionId)
                    .Select(PaymentLine).ToList();
                return Results.Ok(Ok(lines));
            }
        });

        api.MapPost("process-bulk-payments", (SchoolStore db, BulkPaymentBody body) =>
        {
            lock (db.Sync)
            {
                var processed = 0;
                var failed = new List<string>();
                foreach (var p in body.Payments ?? new())
                {
                    var row = CurrentTermRow(db, p.StudentNumber);
                    if (row == null || p.Amount <= 0) { failed.Add(p.StudentNumber ?? ""); continue; }
                    db.AddPayment(row, p.Amount, p.PaymentDate, p.PaymentMethod, p.Reference, "Bulk import", null);
                    processed++;
                }
                var message = failed.Count == 0
                    ? $"{processed} payment(s) processed."
                    : $"{processed} payment(s) processed; not processed: {string.Join(", ", failed)}.";
                return Results.Ok(new { success = failed.Count == 0, message, processedCount = processed });
            }
        });

        // ---- receipts
        api.MapGet("receipt-by-number", (SchoolStore db, string? receiptNumber) =>
        {
            lock (db.Sync)
            {
                var payment = db.FeePayments.FirstOrDefault(p => SchoolStore.Same(p.ReceiptNumber, receiptNumber));
                return Results.Ok(payment == null ? Ok<object?>(null, "Receipt not found.") : Ok<object?>(Receipt(db, payment)));
            }
        });

        api.MapGet("latest-receipt", (SchoolStore db, int? studentTermId) =>
        {
            lock (db.Sync)
            {
                var payment = db.FeePayments.Where(p => p.StudentTermId == studentTermId).OrderByDescending(p => p.TransactionId).FirstOrDefault();
                return Results.Ok(payment == null ? Ok<object?>(null, "No receipt yet.") : Ok<object?>(Receipt(db, payment)));
            }
        });

        api.MapGet("latest-payments", (SchoolStore db, int? top) =>
        {
            lock (db.Sync)
            {
                var list = db.FeePayments.OrderByDescending(p => p.CreatedAt).ThenByDescending(p => p.TransactionId)
                    .Take(top is > 0 ? top.Value : 10)
                    .Select(p =>
                    {
                        var row = db.FindTermRow(p.StudentTermId);
                        return new
                        {
                            p.ReceiptNumber,
                            p.StudentNumber,
                            StudentName = FullName(db.FindStudent(p.StudentNumber)),
                            ClassName = row?.Class ?? "",
                            p.Amount,
                            p.PaymentMethod,
                            p.PaymentDate,
                            p.ReceivedBy,
                            IsNew = false
                        };
                    }).ToList();
                return Results.Ok(Ok(list));
            }
        });

        // ---- discounts
        api.MapGet("student-discount-ledger", (SchoolStore db, string? academicYear, string? term, string? className, string? status,
            string? section, string? searchTerm) =>
        {
            lock (db.Sync)
            {
                var rows = Students(db, academicYear, term, className, section, searchTerm, status).Select(e =>
                {
                    var pos = db.PositionOf(e.Term);
                    db.FeeDiscounts.TryGetValue(e.Term.StudentTermId, out var d);
                    return new
                    {
                        e.Term.StudentTermId,
                        e.Term.StudentNumber,
                        StudentName = FullName(e.Master),
                        Section = db.SectionOf(e.Term),
                        AllocatedFee = pos.Gross,
                        DiscountAmount = pos.Discount,
                        ExpectedFee = pos.Gross - pos.Discount,
                        Reason = d?.Reason
                    };
                }).ToList();
                return Results.Ok(Ok(rows));
            }
        });

        api.MapPost("student-fee-discount", (SchoolStore db, DiscountBody body) =>
        {
            lock (db.Sync)
            {
                var row = db.FindTermRow(body.StudentTermId)
                          ?? db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, body.StudentNumber) && SchoolStore.Same(r.AcademicYear, body.AcademicYear) && SchoolStore.Same(r.Term, body.Term));
                if (row == null) return Results.Ok(Fail("Student term record not found."));
                if (body.Amount < 0) return Results.Ok(Fail("Discount cannot be negative."));
                if (body.Amount == 0) db.FeeDiscounts.Remove(row.StudentTermId);
                else db.FeeDiscounts[row.StudentTermId] = new FeeDiscount { Amount = body.Amount, Reason = body.Reason, Username = body.Username, ModifiedDate = DateTime.Now };
                return Results.Ok(Ok(true, "Discount saved."));
            }
        });

        // ---- previous-term balances
        api.MapGet("previous-term-balances", (SchoolStore db, string? academicYear, string? fromTerm, string? toTerm, string? className,
            string? status, string? searchTerm) =>
        {
            lock (db.Sync)
            {
                var toYear = TargetYear(academicYear, fromTerm, toTerm);
                var rows = Students(db, academicYear, fromTerm, className, null, searchTerm, status).Select(e =>
                {
                    var pos = db.PositionOf(e.Term);
                    var target = db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, e.Term.StudentNumber) && SchoolStore.Same(r.AcademicYear, toYear) && SchoolStore.Same(r.Term, toTerm));
                    return new
                    {
                        e.Term.StudentNumber,
                        StudentName = FullName(e.Master),
                        FromStudentTermId = e.Term.StudentTermId,
                        ToStudentTermId = target?.StudentTermId ?? 0,
                        ClassName = e.Term.Class ?? "",
                        Section = db.SectionOf(e.Term),
                        Stream = e.Term.Stream,
                        ExpectedAmount = pos.Expected,
                        PaidAmount = pos.Paid,
                        PreviousBalance = pos.Outstanding
                    };
                }).ToList();
                return Results.Ok(Ok(rows));
            }
        });

        api.MapPost("previous-term-balance-action", (SchoolStore db, BalanceActionBody body) =>
        {
            lock (db.Sync)
            {
                foreach (var s in body.Students ?? new())
                {
                    db.BalanceActions.RemoveAll(a => SchoolStore.Same(a.AcademicYear, body.AcademicYear) && SchoolStore.Same(a.FromTerm, body.FromTerm)
                                                     && SchoolStore.Same(a.ToTerm, body.ToTerm) && SchoolStore.Same(a.StudentNumber, s.StudentNumber));
                    db.BalanceActions.Add(new BalanceAction
                    {
                        AcademicYear = body.AcademicYear, FromTerm = body.FromTerm, ToTerm = body.ToTerm,
                        StudentNumber = s.StudentNumber ?? "", FromStudentTermId = s.FromStudentTermId, ToStudentTermId = s.ToStudentTermId ?? 0,
                        ActionCode = (body.ActionCode ?? "").Trim().ToUpperInvariant(), Reason = body.Reason, ApprovedBy = body.ApprovedBy,
                        PreviousBalance = s.PreviousBalance, ActionDate = DateTime.Now
                    });
                }
                return Results.Ok(Ok(true, $"Action recorded for {body.Students?.Count ?? 0} student(s)."));
            }
        });

        api.MapPost("previous-term-balances/post-to-new-term", (SchoolStore db, PostBalancesBody body) =>
        {
            lock (db.Sync)
            {
                var toYear = TargetYear(body.AcademicYear, body.FromTerm, body.ToTerm);
                int posted = 0, held = 0, noTarget = 0;
                var actions = db.BalanceActions.Where(a => SchoolStore.Same(a.AcademicYear, body.AcademicYear) && SchoolStore.Same(a.FromTerm, body.FromTerm)
                                                           && SchoolStore.Same(a.ToTerm, body.ToTerm)).ToList();
                var selectedOnly = actions.Any(a => a.ActionCode == "CARRY_FORWARD_SELECTED");
                foreach (var (row, _) in db.Enrolled(body.AcademicYear, body.FromTerm, body.Class))
                {
                    if (!string.IsNullOrWhiteSpace(body.Section) && !SchoolStore.Same(body.Section, "ALL") && !SchoolStore.Same(db.SectionOf(row), body.Section)) continue;
                    var action = actions.LastOrDefault(a => SchoolStore.Same(a.StudentNumber, row.StudentNumber));
                    var target = db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, row.StudentNumber) && SchoolStore.Same(r.AcademicYear, toYear) && SchoolStore.Same(r.Term, body.ToTerm));
                    // With no recorded action a student carries, unless "carry selected only" was chosen for
                    // these terms; with one, only the CARRY_FORWARD actions carry. A hold takes back an earlier posting.
                    if (action == null ? selectedOnly : !action.ActionCode.StartsWith("CARRY_FORWARD"))
                    {
                        if (target != null) db.CarriedForward.Remove(target.StudentTermId);
                        held++;
                        continue;
                    }
                    if (target == null) { noTarget++; continue; }
                    var balance = db.PositionOf(row).Outstanding;
                    if (balance == 0) db.CarriedForward.Remove(target.StudentTermId);
                    else db.CarriedForward[target.StudentTermId] = balance;
                    posted++;
                }
                return Results.Ok(Ok(true, $"{posted} balance(s) posted to {body.ToTerm} {toYear}; {held} held by action; {noTarget} not enrolled in the new term."));
            }
        });
    }

    /// <summary>Term rows of a class with the status, section and search filters of the ledger screens.</summary>
    private static List<(TermRow Term, MasterStudent? Master)> Students(SchoolStore db, string? year, string? term, string? className,
        string? section, string? search, string? status)
    {
        return db.Enrolled(year, term, className)
            .Where(e => string.IsNullOrWhiteSpace(status) || SchoolStore.Same(status, "ALL")
                        || (SchoolStore.Same(status, "ACTIVE") ? SchoolStore.IsActive(e.Term.Status) : SchoolStore.Same(e.Term.Status, status)))
            .Where(e => string.IsNullOrWhiteSpace(section) || SchoolStore.Same(section, "ALL") || SchoolStore.Same(db.SectionOf(e.Term), section))
            .Where(e => string.IsNullOrWhiteSpace(search)
                        || e.Term.StudentNumber.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                        || FullName(e.Master).Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    private static object LedgerRow(SchoolStore db, TermRow row, MasterStudent? m, int rowNum)
    {
        var pos = db.PositionOf(row);
        return new
        {
            RowNum = rowNum,
            row.StudentTermId,
            row.StudentNumber,
            StudentName = FullName(m),
            FirstName = m?.FirstName ?? "",
            LastName = m?.LastName ?? "",
            OtherName = m?.OtherName,
            ClassName = row.Class ?? "",
            Section = db.SectionOf(row),
            PaymentCode = PaymentCodeOf(row, m),
            TotalExpected = pos.Expected,
            TotalPaid = pos.Paid,
            OutstandingBalance = pos.Outstanding,
            DiscountAmount = pos.Discount,
            CarriedForwardAmount = pos.Carried,
            PaymentStatus = pos.Status,
            Charges = pos.Charges.Select(c => new { row.StudentTermId, c.FeeStructureId, c.FeeTypeId, c.FeeName, c.Description, c.Amount }).ToList(),
            Payments = db.FeePayments.Where(p => p.StudentTermId == row.StudentTermId).OrderBy(p => p.TransactionId).Select(PaymentLine).ToList()
        };
    }

    private static object PaymentLine(FeePayment p) => new
    {
        p.ReceiptNumber, p.PaymentDate, p.Amount, p.PaymentMethod, p.ReferenceNumber, p.ReceivedBy
    };

    private static object Receipt(SchoolStore db, FeePayment p)
    {
        var row = db.FindTermRow(p.StudentTermId);
        var m = db.FindStudent(p.StudentNumber);
        return new
        {
            p.ReceiptNumber,
            IssueDate = p.CreatedAt,
            p.StudentNumber,
            StudentFullName = FullName(m),
            ClassName = row?.Class ?? "",
            Stream = row?.Stream,
            PaymentCode = row == null ? "" : PaymentCodeOf(row, m),
            PaymentMethod = p.PaymentMethod ?? "",
            ReferenceNumber = p.ReferenceNumber ?? "",
            AmountPaid = p.Amount,
            p.PreviousBalance,
            p.NewBalance,
            ReceivedBy = p.ReceivedBy ?? "",
            p.VerificationCode
        };
    }

    /// <summary>The student's latest active enrolment (highest year, then term, then record).</summary>
    private static TermRow? CurrentTermRow(SchoolStore db, string? studentNumber) =>
        db.TermRows.Where(r => SchoolStore.Same(r.StudentNumber, studentNumber) && SchoolStore.IsActive(r.Status))
            .OrderByDescending(r => int.TryParse(r.AcademicYear, out var y) ? y : 0)
            .ThenByDescending(r => SchoolStore.TermIndex(r.Term))
            .ThenByDescending(r => r.StudentTermId)
            .FirstOrDefault();

    /// <summary>The year of the target term: the next year when moving from TERM THREE to TERM ONE.</summary>
    private static string? TargetYear(string? year, string? fromTerm, string? toTerm) =>
        SchoolStore.TermIndex(fromTerm) == 3 && SchoolStore.TermIndex(toTerm) == 1 && int.TryParse(year, out var y) ? (y + 1).ToString() : year;

    private static void FillStructure(SchoolStore db, FeeStructure s)
    {
        if (string.IsNullOrWhiteSpace(s.FeeName))
            s.FeeName = db.FeeTypes.FirstOrDefault(f => f.FeeTypeId == s.FeeTypeId)?.FeeName;
        if (string.IsNullOrWhiteSpace(s.Status)) s.Status = "ACTIVE";
        s.ModifiedDate = DateTime.Now;
    }

    private static string PaymentCodeOf(TermRow row, MasterStudent? m) => row.PaymentCode ?? m?.PaymentCode ?? "";

    private static string FullName(MasterStudent? m) =>
        string.Join(" ", new[] { m?.LastName, m?.FirstName, m?.OtherName }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public sealed class PaymentBody
    {
        public int StudentTermId { get; set; }
        public decimal Amount { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string? PaymentMethod { get; set; }
        public string? ReferenceNumber { get; set; }
        public string? Notes { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? ReceivedBy { get; set; }
    }

    public sealed class BulkPaymentBody
    {
        public List<BulkPaymentItem>? Payments { get; set; }
    }

    public sealed class BulkPaymentItem
    {
        public string? StudentNumber { get; set; }
        public decimal Amount { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string? PaymentMethod { get; set; }
        public string? Reference { get; set; }
    }

    public sealed class DiscountBody
    {
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Section { get; set; }
        public decimal Amount { get; set; }
        public string? Reason { get; set; }
        public string? Username { get; set; }
    }

    public sealed class BalanceActionBody
    {
        public string? AcademicYear { get; set; }
        public string? FromTerm { get; set; }
        public string? ToTerm { get; set; }
        public string? ActionCode { get; set; }
        public string? Reason { get; set; }
        public string? ApprovedBy { get; set; }
        public List<BalanceActionStudent>? Students { get; set; }
    }

    public sealed class BalanceActionStudent
    {
        public string? StudentNumber { get; set; }
        public int FromStudentTermId { get; set; }
        public int? ToStudentTermId { get; set; }
        public string? ClassName { get; set; }
        public string? Section { get; set; }
        public string? Stream { get; set; }
        public decimal PreviousBalance { get; set; }
    }

    public sealed class PostBalancesBody
    {
        public string? AcademicYear { get; set; }
        public string? FromTerm { get; set; }
        public string? ToTerm { get; set; }
        public string? Class { get; set; }
        public string? Section { get; set; }
        public string? ApprovedBy { get; set; }
    }
}
