CREATE TABLE IF NOT EXISTS "Rientri" (
	"ID" serial PRIMARY KEY,
	"PARCO" text,
	"CODICE" text,
	"DATA" timestamp
);
