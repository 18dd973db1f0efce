/*
 * Optional settings whose parameters all default to null, so callers can supply any subset by
 * name.
 */
using System;
using System.Collections.Generic;

namespace FenlaNia.Persistence.Orchestration;

public sealed record SeasonTransitionOptions(
    IReadOnlyCollection<int>? RenewPlayerIds = null,
    DateTime? UtcNow = null,
    Action<CareerDbContext>? BeforeCommitHook = null);
