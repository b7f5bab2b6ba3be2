/*
 * Maps proof-of-play records in the "analytic" PostgreSQL schema for Entity Framework Core, and
 * adds a bulk path that streams a list of them through a binary COPY instead of tracked inserts.
 * The constructor sets the schema name, which both the model setup and the COPY command then read.
 */
using Prireto.Common.DataAccess.Extensions;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Common.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.Domain.Analytic;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Analytic;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Collections.Generic;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
public class TransitwareAnalyticDataContext : PostgreSQLDbContext
{
    public DbSet<ProofOfPlayDto> ProofOfPlays { get; set; }

    public TransitwareAnalyticDataContext(
        IDataContextRegistry dbContextRegistry,
        string connectionString,
        NpgsqlDataSource dataSource,
        ILoggerFactory loggerFactory,
        string context = "")
        : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
    {
        // Set here so SchemaName is ready before the model is built or a COPY command is
        // formatted.
        SetSchemaName("analytic");
    }

    public ulong AddBulkProofOfPlay(
        IList<ProofOfPlayDto> proofOfPlays)
    {
        using NpgsqlConnection connection = GetOpenNpgsqlConnection();
        // The column list comes from a blank instance, so it depends only on the type and not on
        // any row's values.
        var insertStatement = new ProofOfPlayDto().GetPropertyNamesToBeInserted();
        using var writer = connection.BeginBinaryImport(
            $"COPY {SchemaName}.proof_of_play ({insertStatement}) from STDIN (FORMAT BINARY)");
        foreach (var proofOfPlay in proofOfPlays)
        {
            writer.StartRow();
            writer.WriteRowData(proofOfPlay, false);
        }

        // Complete commits the import and returns the number of rows written, 0 for an empty list;
        // disposing the writer without it cancels the COPY.
        return writer.Complete();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // Makes tables that are mapped without an explicit schema resolve to "analytic".
        modelBuilder.HasDefaultSchema(SchemaName);   
        new ProofOfPlayDtoMap().Configure(modelBuilder.Entity<ProofOfPlayDto>());
    }
}
