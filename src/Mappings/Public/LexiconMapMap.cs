/*
 * Maps lexicon map entries to the lexicon_map table with Id as primary key; all other columns
 * follow the base configuration and conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain;
using Prireto.Transitware.DataAccess.Domain.Public;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Public
{
    public class LexiconMapMap : EntityTypeConfiguration<LexiconMap>
    {
        protected override void BaseConfigure(EntityTypeBuilder<LexiconMap> builder)
        {
            builder.ToTable("lexicon_map");
            builder.HasKey(b => b.Id);
        }
    }
}
