-- Stand-in for Microsoft SQL Server: the PostgreSQL versions of the SQL Server built-ins that the
-- queries call (GETDATE, DATEDIFF, DATEADD, OBJECT_ID, COLUMNPROPERTY) and of the two routines of
-- database/schema.sql (dbo.fn_formatdatetime, dbo.GETEMPIDAUTHBYMENU). Loaded before the schema.
SET check_function_bodies = off;

CREATE SCHEMA IF NOT EXISTS dbo;

CREATE FUNCTION dbo.getdate() RETURNS timestamp LANGUAGE sql STABLE
AS $$ SELECT LOCALTIMESTAMP(3) $$;

-- The count of unit boundaries crossed from startdate to enddate, as SQL Server counts them.
CREATE FUNCTION dbo.datediff(part text, startdate timestamp, enddate timestamp) RETURNS int LANGUAGE sql IMMUTABLE
AS $$
    SELECT CASE
        WHEN part IN ('year', 'yy', 'yyyy') THEN (extract(year FROM enddate) - extract(year FROM startdate))::int
        WHEN part IN ('month', 'mm', 'm') THEN ((extract(year FROM enddate) - extract(year FROM startdate)) * 12
            + extract(month FROM enddate) - extract(month FROM startdate))::int
        WHEN part IN ('day', 'dd', 'd') THEN enddate::date - startdate::date
    END
$$;

CREATE FUNCTION dbo.dateadd(part text, amount int, startdate timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE
AS $$
    SELECT startdate + amount * CASE
        WHEN part IN ('year', 'yy', 'yyyy') THEN interval '1 year'
        WHEN part IN ('month', 'mm', 'm') THEN interval '1 month'
        WHEN part IN ('day', 'dd', 'd') THEN interval '1 day'
    END
$$;

CREATE FUNCTION dbo.object_id(objectname text) RETURNS oid LANGUAGE sql STABLE
AS $$ SELECT to_regclass(quote_ident(objectname))::oid $$;

CREATE FUNCTION dbo.columnproperty(objectid oid, columnname text, property text) RETURNS int LANGUAGE sql STABLE
AS $$
    SELECT CASE WHEN property = 'IsIdentity' THEN
        (SELECT count(*)::int FROM pg_attribute WHERE attrelid = objectid AND attname = columnname AND attidentity <> '')
    END
$$;

-- dbo.fn_formatdatetime: the date in the pattern, whose yyyy, mm, dd, hh, MM, ss stand for
-- year, month, day, hour, minute and second.
CREATE FUNCTION dbo.fn_formatdatetime(value timestamp, pattern varchar) RETURNS varchar LANGUAGE sql IMMUTABLE
AS $$
    SELECT replace(replace(replace(replace(replace(replace(pattern,
        'yyyy', to_char(value, 'YYYY')), 'mm', to_char(value, 'MM')), 'dd', to_char(value, 'DD')),
        'hh', to_char(value, 'HH24')), 'MM', to_char(value, 'MI')), 'ss', to_char(value, 'SS'))
$$;

-- dbo.GETEMPIDAUTHBYMENU: the employees that the user may see in the menu.
CREATE FUNCTION dbo.GETEMPIDAUTHBYMENU(menuid varchar, userid varchar) RETURNS TABLE ("EmployeeID" varchar) LANGUAGE sql STABLE
AS $$
    SELECT DISTINCT a."EmployeeID" FROM dbo."PCMAUTHEMP" a WHERE a."MenuID" = menuid AND a."UserID" = userid
$$;
