-- Function that the upgrade scripts of RENLEREN.Common.DBUpgrade.ScriptFactory call: whether a schema, sequence,
-- table, column, index or constraint exists. Create it once in the database before running such a script.
CREATE OR REPLACE FUNCTION public.fnc_objectoexiste(pctipo text, pcnometabela text, pcnomeobjeto text)
  RETURNS boolean AS
$BODY$
DECLARE
	vcschema text := lower(split_part(pcnometabela, '.', 1));
	vcnome text := lower(split_part(pcnometabela, '.', 2));
	vcobjeto text := lower(pcnomeobjeto);
	vccontype "char";
BEGIN
	CASE upper(pctipo)
		WHEN 'NAMESPACE' THEN
			RETURN EXISTS (SELECT 1 FROM pg_namespace WHERE nspname = vcobjeto);
		WHEN 'SEQUENCE' THEN
			RETURN EXISTS (SELECT 1 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
				WHERE c.relkind = 'S' AND n.nspname = vcschema AND c.relname = vcnome);
		WHEN 'TABLE' THEN
			RETURN EXISTS (SELECT 1 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
				WHERE c.relkind IN ('r', 'p') AND n.nspname = vcschema AND c.relname = vcnome);
		WHEN 'COLUMN' THEN
			RETURN EXISTS (SELECT 1 FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
				WHERE n.nspname = vcschema AND c.relname = vcnome AND a.attname = vcobjeto AND a.attnum > 0 AND NOT a.attisdropped);
		WHEN 'INDEX' THEN
			RETURN EXISTS (SELECT 1 FROM pg_index i JOIN pg_class ci ON ci.oid = i.indexrelid JOIN pg_class c ON c.oid = i.indrelid JOIN pg_namespace n ON n.oid = c.relnamespace
				WHERE n.nspname = vcschema AND c.relname = vcnome AND ci.relname = vcobjeto);
		WHEN 'CONSTRAINT', 'FOREIGN KEY CONSTRAINT', 'PRIMARY KEY CONSTRAINT', 'UNIQUE CONSTRAINT', 'CHECK CONSTRAINT' THEN
			vccontype := CASE upper(pctipo) WHEN 'FOREIGN KEY CONSTRAINT' THEN 'f' WHEN 'PRIMARY KEY CONSTRAINT' THEN 'p'
				WHEN 'UNIQUE CONSTRAINT' THEN 'u' WHEN 'CHECK CONSTRAINT' THEN 'c' END;
			RETURN EXISTS (SELECT 1 FROM pg_constraint k JOIN pg_class c ON c.oid = k.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace
				WHERE n.nspname = vcschema AND c.relname = vcnome
				AND (vccontype IS NULL OR k.contype = vccontype)
				AND (vcobjeto = '' OR k.conname = vcobjeto));
		ELSE
			RAISE EXCEPTION 'Tipo de objeto desconhecido: %', pctipo;
	END CASE;
END;
$BODY$
LANGUAGE plpgsql VOLATILE;
