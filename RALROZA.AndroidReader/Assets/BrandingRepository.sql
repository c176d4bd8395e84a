-- The app's shipped branding, in its plainest working form: a plain (unencrypted) SQLite file, since the
-- SQLite build in use ignores the cipher key and pragmas that Configuration.AbsorbBranding sends (006
-- Configuration/Configuration.2.cs). AbsorbBranding reads these three tables with sqlite-net, so the table and
-- column names are the class and property names of LibraryConfigComm, LibraryInternationalizationComm (008)
-- and AboutInfoComm; it needs one LibraryConfigComm row. That row's BrandKey is the brand MainActivity passes
-- to ReaderApplication, which then applies it (ReaderApplication.cs, GetLibraryConfig); IsServerUrlOverrideable
-- lets the configOverride file point the app at the publisher's server.
-- Made with: sqlite3 BrandingRepository.db < BrandingRepository.sql   (from this folder, on a missing .db)

CREATE TABLE "LibraryConfigComm" (
    "TableId" integer primary key not null,
    "PublisherId" bigint,
    "PrintMaxWordCount" integer,
    "CopyMaxWordCountDaily" integer,
    "BrandKey" varchar,
    "Version" varchar,
    "ProductIdPrefix" varchar,
    "StripePublicKey" varchar,
    "StripePublicKeyTest" varchar,
    "StripeStoreUrl" varchar,
    "StripeStoreUrlTest" varchar,
    "HideRegistrationLink" integer,
    "IsIapenabled" integer,
    "IsAnonymousEnabled" integer,
    "IsLoginEmailBased" integer,
    "IsServerUrlOverrideable" integer,
    "AnonymousRequiresToken" integer,
    "IsRememberMeAllowed" integer,
    "AuthorizationId" integer,
    "AuthorizationMethod" integer,
    "Urlprefix" varchar,
    "LastModified" bigint,
    "LoginLogo" blob,
    "DefaultBookSplash" blob,
    "LibraryIcon" blob,
    "Theme" varchar,
    "BuiltInLinkingOverride" varchar,
    "BuiltInServerOverride" varchar,
    "MicrosoftTenantOverride" varchar,
    "IsMicrosoftSsoEnabled" integer,
    "AvailableTitlesSectionDisabled" integer,
    "AvailableTitlesSectionDefaultsCollapsed" integer,
    "PublisherRef" varchar(36),
    "Position" integer,
    "UserTitlesEnabled" integer
);

CREATE TABLE "LibraryInternationalizationComm" (
    "TableId" integer primary key not null,
    "LibraryConfigId" bigint,
    "Language" integer,
    "Name" varchar,
    "ResetPasswordUrl" varchar,
    "RegistrationUrl" varchar,
    "AccountNotActiveMessage" varchar,
    "LoginCustomPlaceholder" varchar,
    "LibraryNoTitlesMessage" varchar,
    "LicenseAgreementLink" varchar,
    "PrivacyPolicyLink" varchar,
    "LoginFlavourText" varchar
);

CREATE TABLE "AboutInfoComm" (
    "TableId" integer primary key not null,
    "LibraryInternationalizationTableId" bigint
);

-- LastModified is in ticks (storeDateTimeAsTicks): 2024-01-01. Print and copy caps of 1000 words; no store, no
-- anonymous access, no Microsoft sign-in; remember-me allowed, the remembered login signing in again with its session
-- (AuthorizationMethod 2, KeepUpToDate).
INSERT INTO "LibraryConfigComm" VALUES (
    1, 0, 1000, 1000, 'prolibro', '1', '', '', '', '', '',
    0, 0, 0, 0, 1, 0, 1, 0, 2, '', 638396640000000000,
    NULL, NULL, NULL, '', '', '', '',
    0, 0, 0, '00000000-0000-0000-0000-000000000000', 0, 0
);
