-- Stand-in for the club scoring database that 004 BravorioClubProvider reads over ODBC
-- (Database=siusclub): the table hits with the columns the provider selects and filters on.
create table if not exists hits (
    hits_id bigserial primary key,
    line varchar(10) not null,
    decimal_score double precision,
    x_frame_in_mm double precision,
    y_frame_in_mm double precision,
    hit_number integer,
    hit_timestamp bigint,
    caliber double precision,
    target varchar(40),
    sequence_event integer,
    step integer,
    series integer,
    start_timestamp bigint
);
