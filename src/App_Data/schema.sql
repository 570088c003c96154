-- BraneVex database schema (T-SQL, SQL Server).
-- The SQL Server stand-in (stubs/SqlServer, a TDS server handing statements on to PostgreSQL)
-- loads this same file, translated, into an empty database.

CREATE TABLE [User] (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Email nvarchar(255) UNIQUE,
    Password nvarchar(max),
    Logo nvarchar(max),
    Name nvarchar(max),
    Description nvarchar(max)
);

CREATE TABLE [Service] (
    Id int PRIMARY KEY,
    Facebook nvarchar(max),
    Twitter nvarchar(max),
    Google nvarchar(max)
);

CREATE TABLE [AvatarSN] (
    Id int PRIMARY KEY,
    Facebook nvarchar(max),
    Twitter nvarchar(max),
    Google nvarchar(max)
);

CREATE TABLE [Liker] (
    Id int PRIMARY KEY,
    Facebook int NOT NULL DEFAULT 0,
    Twitter int NOT NULL DEFAULT 0,
    Google int NOT NULL DEFAULT 0
);

CREATE TABLE [Post] (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Id_user int,
    Message nvarchar(max),
    Date datetime,
    Picture nvarchar(max),
    SocialNetwork nvarchar(50),
    N_Likes int,
    N_Comments int,
    N_Shares int
);

CREATE TABLE [TagPost] (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Id_user int,
    Tag nvarchar(max),
    Message nvarchar(max),
    Date datetime,
    Picture nvarchar(max),
    SocialNetwork nvarchar(50),
    Img_Tag nvarchar(max)
);
