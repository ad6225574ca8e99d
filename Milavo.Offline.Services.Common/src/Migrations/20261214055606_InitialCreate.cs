/*
 * Builds the first SQLite schema with EF Core's MigrationBuilder. Up creates seventeen tables,
 * each after the tables its foreign keys point at, then adds indexes on those key columns; Down
 * drops the same seventeen with dependants first. Content runs from Courses to Chapters to Units,
 * and each unit owns its Attachments, Article, Exam, Game and Video; an exam owns its
 * ExamQuestions and one ExamSettings row. Accounts own Users, and AccountCourses and UserCourses
 * link both to courses. Every foreign key cascades on delete. Commands, CompletedUnits and
 * TakenExams carry no foreign keys and stand apart.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Milavo.Offline.Services.Common.src.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Keyed by a Guid that the SQLite provider stores as TEXT. Created first because Users
            // and AccountCourses both reference UID. The maxLength values here and below are model
            // metadata: the columns are plain TEXT, and SQLite neither cuts nor rejects longer
            // strings.
            migrationBuilder.CreateTable(
                name: "Accounts",
                columns: table => new
                {
                    UID = table.Column<Guid>(type: "TEXT", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Accounts", x => x.UID);
                });

            // Has no foreign keys and is keyed by a Guid. Data and LastException are NOT NULL text
            // and Retries a NOT NULL integer, so every insert must give all three a value.
            migrationBuilder.CreateTable(
                name: "Commands",
                columns: table => new
                {
                    Key = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Data = table.Column<string>(type: "TEXT", nullable: false),
                    LastException = table.Column<string>(type: "TEXT", nullable: false),
                    Retries = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Commands", x => x.Key);
                });

            // Has no foreign keys, so its rows stay when the course or user they name is deleted.
            migrationBuilder.CreateTable(
                name: "CompletedUnits",
                columns: table => new
                {
                    AccountUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    CourseID = table.Column<int>(type: "INTEGER", nullable: false),
                    UnitID = table.Column<int>(type: "INTEGER", nullable: false),
                    UserUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FlagForDelete = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key covers all four columns, so one unit is recorded once per account,
                    // course and user, and inserting the same four values again fails. Because
                    // AccountUID leads, lookups by AccountUID, or by AccountUID and CourseID, can
                    // use the key; lookups by UnitID or UserUID alone cannot.
                    table.PrimaryKey("PK_CompletedUnits", x => new { x.AccountUID, x.CourseID, x.UnitID, x.UserUID });
                });

            // ID has no Autoincrement annotation, unlike TakenExams.ID, so EF Core writes the ID
            // it is given on insert. Expires is a DateOnly stored as TEXT. Tags is one TEXT
            // column, so a list of tags has to become a single string before it is stored.
            migrationBuilder.CreateTable(
                name: "Courses",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Expires = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Gender = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatorName = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    LastUpdate = table.Column<long>(type: "INTEGER", nullable: true),
                    Background = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ViewMin = table.Column<int>(type: "INTEGER", nullable: true),
                    ViewMax = table.Column<int>(type: "INTEGER", nullable: true),
                    Hero = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Intro = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Courses", x => x.ID);
                });

            // TakenExams is the only table here whose key the database generates. Autoincrement
            // makes SQLite never reuse an ID: after rows 1 to 5, deleting row 5 and inserting
            // again gives 6. The course, unit, exam and user columns are plain values with no
            // foreign keys, so taken exams outlive the content they refer to.
            migrationBuilder.CreateTable(
                name: "TakenExams",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccountUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    CourseID = table.Column<int>(type: "INTEGER", nullable: false),
                    UnitID = table.Column<int>(type: "INTEGER", nullable: false),
                    ExamID = table.Column<int>(type: "INTEGER", nullable: false),
                    UserUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    PassScore = table.Column<int>(type: "INTEGER", nullable: false),
                    FinalScore = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalDuration = table.Column<int>(type: "INTEGER", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FlagForDelete = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TakenExams", x => x.ID);
                });

            // Each user belongs to exactly one account through the required AccountId. Token and
            // RefreshToken may be null, and Mobile is stored as an INTEGER.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    UID = table.Column<Guid>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    LastName = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    Mobile = table.Column<long>(type: "INTEGER", nullable: true),
                    Password = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    IsMale = table.Column<bool>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Token = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    RefreshToken = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    AccountId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.UID);
                    // Deleting an account deletes its users, and through the cascade on
                    // UserCourses, their links to courses too.
                    table.ForeignKey(
                        name: "FK_Users_Accounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "Accounts",
                        principalColumn: "UID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Link table giving accounts many-to-many access to courses.
            migrationBuilder.CreateTable(
                name: "AccountCourses",
                columns: table => new
                {
                    AccountsUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoursesID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Each account and course pair can appear only once; linking the same pair
                    // again fails on this key.
                    table.PrimaryKey("PK_AccountCourses", x => new { x.AccountsUID, x.CoursesID });
                    table.ForeignKey(
                        name: "FK_AccountCourses_Accounts_AccountsUID",
                        column: x => x.AccountsUID,
                        principalTable: "Accounts",
                        principalColumn: "UID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AccountCourses_Courses_CoursesID",
                        column: x => x.CoursesID,
                        principalTable: "Courses",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // SortID is NOT NULL, so every chapter row needs an order value.
            migrationBuilder.CreateTable(
                name: "Chapters",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    SortID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Chapters", x => x.ID);
                    // Deleting a course deletes its chapters, then their units, then everything
                    // each unit owns. CompletedUnits and TakenExams rows naming that course are
                    // left in place.
                    table.ForeignKey(
                        name: "FK_Chapters_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Link table giving users many-to-many access to courses, with the same
            // one-row-per-pair rule as AccountCourses.
            migrationBuilder.CreateTable(
                name: "UserCourses",
                columns: table => new
                {
                    CoursesID = table.Column<int>(type: "INTEGER", nullable: false),
                    UsersUID = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserCourses", x => new { x.CoursesID, x.UsersUID });
                    table.ForeignKey(
                        name: "FK_UserCourses_Courses_CoursesID",
                        column: x => x.CoursesID,
                        principalTable: "Courses",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_UserCourses_Users_UsersUID",
                        column: x => x.UsersUID,
                        principalTable: "Users",
                        principalColumn: "UID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Synced is a required flag, so every unit row stores true or false. Title, Author and
            // Summary carry the same unenforced length of 50.
            migrationBuilder.CreateTable(
                name: "Units",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    TypeID = table.Column<int>(type: "INTEGER", nullable: true),
                    RefID = table.Column<int>(type: "INTEGER", nullable: true),
                    Title = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Author = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Summary = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Text = table.Column<string>(type: "TEXT", nullable: true),
                    Synced = table.Column<bool>(type: "INTEGER", nullable: false),
                    ChapterId = table.Column<int>(type: "INTEGER", nullable: false),
                    SortID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Units", x => x.ID);
                    // Deleting a chapter deletes its units, and with them their attachments,
                    // article, exam, game and video.
                    table.ForeignKey(
                        name: "FK_Units_Chapters_ChapterId",
                        column: x => x.ChapterId,
                        principalTable: "Chapters",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Keyed by a Guid UID and not by ID, so two article rows may share the same ID.
            migrationBuilder.CreateTable(
                name: "Articles",
                columns: table => new
                {
                    UID = table.Column<Guid>(type: "TEXT", nullable: false),
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Articles", x => x.UID);
                    table.ForeignKey(
                        name: "FK_Articles_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Keyed by ID. Its UnitId index is not unique, so one unit can have many attachments.
            migrationBuilder.CreateTable(
                name: "Attachments",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    TypeID = table.Column<int>(type: "INTEGER", nullable: true),
                    Text = table.Column<string>(type: "TEXT", nullable: true),
                    Length = table.Column<long>(type: "INTEGER", nullable: true),
                    MD5 = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Attachments", x => x.ID);
                    table.ForeignKey(
                        name: "FK_Attachments_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // A unit has at most one exam, enforced by the unique index on UnitId added below.
            migrationBuilder.CreateTable(
                name: "Exams",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Exams", x => x.ID);
                    table.ForeignKey(
                        name: "FK_Exams_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Keyed by UID, like Articles, with ID kept as a separate required column.
            migrationBuilder.CreateTable(
                name: "Games",
                columns: table => new
                {
                    UID = table.Column<Guid>(type: "TEXT", nullable: false),
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    TypeID = table.Column<int>(type: "INTEGER", nullable: true),
                    Length = table.Column<long>(type: "INTEGER", nullable: true),
                    MD5 = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Games", x => x.UID);
                    table.ForeignKey(
                        name: "FK_Games_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sync is a nullable flag, unlike Units.Synced, so a video row can leave it unset.
            migrationBuilder.CreateTable(
                name: "Videos",
                columns: table => new
                {
                    UID = table.Column<Guid>(type: "TEXT", nullable: false),
                    Asset = table.Column<string>(type: "TEXT", nullable: true),
                    Duration = table.Column<int>(type: "INTEGER", nullable: true),
                    TypeID = table.Column<int>(type: "INTEGER", nullable: true),
                    Length = table.Column<long>(type: "INTEGER", nullable: true),
                    MD5 = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    Picture = table.Column<string>(type: "TEXT", nullable: true),
                    Sync = table.Column<bool>(type: "INTEGER", nullable: true),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Videos", x => x.UID);
                    table.ForeignKey(
                        name: "FK_Videos_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // The answers of a question are kept as text in AnswersJson rather than in a table of
            // their own. Score, Feedback and Time are all required integers.
            migrationBuilder.CreateTable(
                name: "ExamQuestions",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false),
                    Question = table.Column<string>(type: "TEXT", nullable: false),
                    AnswersJson = table.Column<string>(type: "TEXT", nullable: false),
                    Score = table.Column<int>(type: "INTEGER", nullable: false),
                    Feedback = table.Column<int>(type: "INTEGER", nullable: false),
                    Time = table.Column<int>(type: "INTEGER", nullable: false),
                    ExamId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExamQuestions", x => x.ID);
                    table.ForeignKey(
                        name: "FK_ExamQuestions_Exams_ExamId",
                        column: x => x.ExamId,
                        principalTable: "Exams",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // ExamId is both the primary key and the foreign key, so an exam has at most one
            // settings row, and that row is deleted with the exam. Every setting is nullable.
            migrationBuilder.CreateTable(
                name: "ExamSettings",
                columns: table => new
                {
                    ExamId = table.Column<int>(type: "INTEGER", nullable: false),
                    PassingScore = table.Column<int>(type: "INTEGER", nullable: true),
                    IsLTR = table.Column<bool>(type: "INTEGER", nullable: true),
                    ScrambleQuestions = table.Column<bool>(type: "INTEGER", nullable: true),
                    DefaultQuestionTime = table.Column<int>(type: "INTEGER", nullable: true),
                    CanReturn = table.Column<bool>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Using the foreign key as the key makes the relation one-to-one without
                    // needing a separate unique index.
                    table.PrimaryKey("PK_ExamSettings", x => x.ExamId);
                    table.ForeignKey(
                        name: "FK_ExamSettings_Exams_ExamId",
                        column: x => x.ExamId,
                        principalTable: "Exams",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // The link table's key leads with AccountsUID, so this index covers finding the
            // accounts of a course and the cascade from Courses.
            migrationBuilder.CreateIndex(
                name: "IX_AccountCourses_CoursesID",
                table: "AccountCourses",
                column: "CoursesID");

            // Unique: a unit can hold at most one article, and a second row with the same UnitId
            // fails.
            migrationBuilder.CreateIndex(
                name: "IX_Articles_UnitId",
                table: "Articles",
                column: "UnitId",
                unique: true);

            // Not unique, so many attachments can share a unit.
            migrationBuilder.CreateIndex(
                name: "IX_Attachments_UnitId",
                table: "Attachments",
                column: "UnitId");

            migrationBuilder.CreateIndex(
                name: "IX_Chapters_CourseId",
                table: "Chapters",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_ExamQuestions_ExamId",
                table: "ExamQuestions",
                column: "ExamId");

            // Unique, so a unit can hold at most one exam.
            migrationBuilder.CreateIndex(
                name: "IX_Exams_UnitId",
                table: "Exams",
                column: "UnitId",
                unique: true);

            // Unique, so a unit can hold at most one game.
            migrationBuilder.CreateIndex(
                name: "IX_Games_UnitId",
                table: "Games",
                column: "UnitId",
                unique: true);

            // Not unique, so a chapter can hold many units.
            migrationBuilder.CreateIndex(
                name: "IX_Units_ChapterId",
                table: "Units",
                column: "ChapterId");

            // UserCourses' key leads with CoursesID, so this index covers lookups by user and the
            // cascade from Users.
            migrationBuilder.CreateIndex(
                name: "IX_UserCourses_UsersUID",
                table: "UserCourses",
                column: "UsersUID");

            // Covers listing an account's users and the cascade from Accounts.
            migrationBuilder.CreateIndex(
                name: "IX_Users_AccountId",
                table: "Users",
                column: "AccountId");

            // Unique, so a unit can hold at most one video.
            migrationBuilder.CreateIndex(
                name: "IX_Videos_UnitId",
                table: "Videos",
                column: "UnitId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables go before the tables they reference. ExamQuestions and ExamSettings are
            // dropped before Exams. The five per-unit tables go before Units, and Users goes only
            // after UserCourses.
            migrationBuilder.DropTable(
                name: "AccountCourses");

            migrationBuilder.DropTable(
                name: "Articles");

            migrationBuilder.DropTable(
                name: "Attachments");

            migrationBuilder.DropTable(
                name: "Commands");

            migrationBuilder.DropTable(
                name: "CompletedUnits");

            migrationBuilder.DropTable(
                name: "ExamQuestions");

            migrationBuilder.DropTable(
                name: "ExamSettings");

            migrationBuilder.DropTable(
                name: "Games");

            migrationBuilder.DropTable(
                name: "TakenExams");

            migrationBuilder.DropTable(
                name: "UserCourses");

            migrationBuilder.DropTable(
                name: "Videos");

            migrationBuilder.DropTable(
                name: "Exams");

            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "Units");

            // Accounts goes after Users and AccountCourses, the two tables that reference it.
            migrationBuilder.DropTable(
                name: "Accounts");

            migrationBuilder.DropTable(
                name: "Chapters");

            // Courses goes last, after Chapters and both link tables that point at it are gone.
            migrationBuilder.DropTable(
                name: "Courses");
        }
    }
}
