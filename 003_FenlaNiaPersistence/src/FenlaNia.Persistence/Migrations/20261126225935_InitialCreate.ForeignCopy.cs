using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Metadata;
using FenlaNia.Persistence;

#nullable disable

namespace FenlaNia.Persistence.Migrations
{
    [DbContext(typeof(CareerDbContext))]
    [Migration("20261126225935_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
