-- Stand-in for SQL Server's GETDATE(), which the module's SQL Server statements call: the current local timestamp.
CREATE OR REPLACE FUNCTION GETDATE() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT LOCALTIMESTAMP $$;
