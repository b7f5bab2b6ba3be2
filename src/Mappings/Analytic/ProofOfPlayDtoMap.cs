/*
 * Maps the proof-of-play DTO to the proof_of_play table with Id as its key.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Analytic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Analytic;

public class ProofOfPlayDtoMap : EntityTypeConfiguration<ProofOfPlayDto>
{
    #region Protected 

    protected override void BaseConfigure(EntityTypeBuilder<ProofOfPlayDto> builder)
    {
        builder.ToTable("proof_of_play");
        builder.HasKey(x => x.Id);
    }
    #endregion
}
