-- Schema of the voucher publisher: one row per access key already moved.
CREATE SCHEMA IF NOT EXISTS renlerenshare;

CREATE TABLE IF NOT EXISTS renlerenshare.comprovanteescaneado (
    chaveacesso varchar(44) NOT NULL PRIMARY KEY
);
